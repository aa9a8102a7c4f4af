using System.IO;
using System.Linq;
using System.Windows.Forms;
using NPOI.XSSF.UserModel;
using NXOpen;
using OBRELIN.BOM.BOM;
using OBRELIN.BOM.ScrewEjectorPin;
using Xunit;

namespace GarviVio.Tests
{
    public class EjectorTests
    {
        // A plate; ejector pins E1 (head, shank) and E2 (head, shoulder, pin); shot pins S1, S2.
        private const string Plate = "block P 0 0 0 200 200 20\n" +
                                     "shaft E1 20 20 0 0 0 1 10 5 5 100\nshaft E2 60 20 0 0 0 1 10 5 6 60 3 40\n" +
                                     "shaft S1 100 20 0 0 0 -1 12 6 8 50\nshaft S2 140 20 0 0 0 -1 12 6 8 50\n";

        private static string Entries(UserFolder folder) =>
            string.Join(" ", folder.Part.GetModlPartInfos().OfType<EjectorPin>().Select(p => $"{p.Name}:{p.GetSelectObject().Single().Name}:{p.Specification}:{p.Type}"));

        [Fact]
        public void TagEjectorBooksPinsAsTheChosenItemAndRefusesOthers()
        {
            using (var folder = new UserFolder(Plate))
            {
                var shown = UserFolder.Answer("selection0=P,E1\nenum01=顶针\napply\nselection0=E2\nenum01=有托顶针\napply\n" +
                                              "selection0=S1,S2\nenum01=射销\nok\n", GarviVioTagEjector.Show_MY_TagEjector);
                Assert.Contains("[selection0] selection0 = E1\n", shown.Replace("\r", ""));
                Assert.Equal("EP01:E1:EP5*105:Normal EP02:E2:EP3*105:Normal SP01:S1:SP8*56:ShotPin SP02:S2:SP8*56:ShotPin", Entries(folder));
                Assert.Equal(4, folder.Part.GetModlPartInfos().Count());

                // Booked pins are refused the next time.
                UserFolder.Answer("selection0=E1\nok\n", GarviVioTagEjector.Show_MY_TagEjector);
                Assert.Equal(4, folder.Part.GetModlPartInfos().Count());

                // The standard BOM (paged, merged), saved where its save dialog proposes: shot pins one row each.
                using (var timer = new Timer { Interval = 200 })
                {
                    timer.Tick += (sender, e) => (Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.AcceptButton != null)?.AcceptButton as Button)?.PerformClick();
                    timer.Start();
                    new PrintBomFactory(folder.Part, null) { IsPaging = true, IsMerge = true }.CreateBom();
                }
                var sheet = new XSSFWorkbook(Path.Combine(folder.Root, "part.xlsx")).GetSheet("标准件");
                Assert.Equal(new[] { "射销 SP 1 SP8*56", "射销 SP 1 SP8*56", "顶针 EP 1 EP5*105", "顶针 EP 2 EP3*105", "" },
                    Enumerable.Range(7, 5).Select(r => string.Join(" ", new[] { 1, 3, 4, 5 }.Select(c => sheet.GetRow(r)?.GetCell(c)?.ToString()))).Select(t => t.Trim()));
            }
        }

        [Fact]
        public void EjectorPinBooksOnePinByHandAndNothingWhenCancelled()
        {
            using (var folder = new UserFolder(Plate))
            {
                UserFolder.Answer("selection0=E1\nenum01=射销\ncancel\n", GarviVioEjectorPin.Show_MY_EjectorPin);
                Assert.Empty(folder.Part.GetModlPartInfos());

                UserFolder.Answer("selection0=E1,S1\nenum01=射销\nok\n", GarviVioEjectorPin.Show_MY_EjectorPin);
                Assert.Equal("SP01:S1:SP8*56:ShotPin", Entries(folder));

                // A pin that is a component keeps the component's name.
                File.WriteAllText(Path.Combine(folder.Root, "pin.prt"), "shaft E 0 0 0 0 0 1 10 5 4 80\n");
                File.WriteAllText(Path.Combine(folder.Root, "asm.prt"), "component C1 pin.prt\n");
                Session.GetSession().Parts.OpenDisplay(Path.Combine(folder.Root, "asm.prt"), out _);
                UserFolder.Answer("selection0=C1\nenum01=顶针\nok\n", GarviVioEjectorPin.Show_MY_EjectorPin);
                Assert.Equal("C1:C1:EP4*85:Normal", Entries(folder));
            }
        }
    }
}
