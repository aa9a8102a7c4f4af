using System.Linq;
using NXOpen;
using OBRELIN.BOM;
using OBRELIN.BOM.ProjectManagement;
using Xunit;

namespace GarviVio.Tests
{
    public class UpGlobalTests
    {
        [Fact]
        public void BodysListsThePartsSolidsAndBodysOfTypeFiltersByCategory()
        {
            using (var folder = new UserFolder("block A 0 0 0 10 10 10\nblock B 20 0 0 5 5 5 0 1 0 -1 0 0\nattr B DB_BodyType 外购\n"))
            {
                Assert.Equal(new[] { "A", "B" }, folder.Part.Bodys().Select(b => b.Name));
                Assert.Equal(new[] { "B" }, folder.Part.BodysOfType(PartInfoBase.Categorys.外购).Select(b => b.Name));
                Assert.Equal(new[] { "A" }, folder.Part.BodysOfType(c => c == PartInfoBase.Categorys.None).Select(b => b.Name));
            }
        }
    }
}
