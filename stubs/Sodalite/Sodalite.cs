// Stand-in for Sodalite, the mod library that serves the wrist menu's buttons: it can't be had here.
using System;
using System.Collections.Generic;

namespace Sodalite.Api
{
    public delegate void ButtonClickEvent(object sender, ButtonClickEventArgs args);

    public class ButtonClickEventArgs : EventArgs
    {
    }

    public class WristMenuButton
    {
        private readonly ButtonClickEvent clickEvent;

        public WristMenuButton(string text, ButtonClickEvent clickEvent)
        {
            Text = text;
            this.clickEvent = clickEvent;
        }

        public string Text { get; }

        /// <summary>What the wrist menu does when the player presses the button.</summary>
        public void Press() => clickEvent?.Invoke(this, new ButtonClickEventArgs());
    }

    public static class WristMenuAPI
    {
        public static readonly List<WristMenuButton> Buttons = new List<WristMenuButton>();
    }
}

namespace Sodalite.ModPanel
{
    public class ModPanelPage
    {
    }
}

namespace Sodalite.UiWidgets
{
    public class UiWidget
    {
    }
}
