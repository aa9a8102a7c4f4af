// Stand-in for the NX host (NXOpen.MenuBar and Session.LibraryUnloadOption): the menu bar's actions, which NX calls
// when the user presses a button of a menu file whose ACTIONS name them.
using System.Collections.Generic;

namespace NXOpen
{
    public partial class Session
    {
        public enum LibraryUnloadOption { Immediately, Explicitly, AtTermination }
    }
}

namespace NXOpen.MenuBar
{
    public class MenuBarManager
    {
        public enum CallbackStatus { Continue, Cancel, Error }

        public delegate CallbackStatus ActionCallback(MenuButtonEvent buttonEvent);

        private readonly Dictionary<string, ActionCallback> actions = new Dictionary<string, ActionCallback>();

        internal MenuBarManager() { }

        public void AddMenuAction(string actionName, ActionCallback callback) => actions[actionName] = callback;

        /// <summary>What NX does when the user presses the button: calls the callback registered for its action.</summary>
        public CallbackStatus PressButton(string buttonName, string actionName)
        {
            if (!actions.TryGetValue(actionName, out var callback)) throw new NXException($"No action '{actionName}' is registered");
            return callback(new MenuButtonEvent(new MenuButton(buttonName)));
        }
    }

    public class MenuButton
    {
        internal MenuButton(string buttonName) { ButtonName = buttonName; }

        public string ButtonName { get; }
    }

    public class MenuButtonEvent
    {
        internal MenuButtonEvent(MenuButton activeButton) { ActiveButton = activeButton; }

        public MenuButton ActiveButton { get; }
    }
}
