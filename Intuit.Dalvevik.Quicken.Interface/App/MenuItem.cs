using System.Collections.Generic;
using System.Windows.Input;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// One entry of the engine's menu: its text, its native command id, its shortcut and
    /// sub-entries.
    /// </summary>
    public class MenuItem
    {
        public string Text { get; set; }

        public int MenuId { get; set; }

        public ModifierKeys InputGestureModifier { get; set; }

        public Key InputGestureKey { get; set; }

        public IEnumerable<MenuItem> Children { get; set; }

        public bool Enabled { get; set; }

        public bool Checked { get; set; }
    }
}
