/*
 * Watches Windows Forms key-down and key-up messages before they are dispatched, tracks whether
 * Ctrl is held in static state shared by all instances, and hands every other key-down, combined
 * with that Ctrl flag, to a static callback.
 */
using System;
using System.Windows.Forms;

namespace LANNOLOR.Welrilio.SysCommonModule
{
    public class InterceptKeys : IMessageFilter
    {
        public static Func<Keys, bool> KeysCallback { get; set; }

        private static Keys _ctrlKey;

        #region IMessageFilter Members

        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x0100: // Key down.
                    var keyDownEvent = (Keys)(int)m.WParam;
                    if (keyDownEvent == Keys.ControlKey)
                    {
                        _ctrlKey = Keys.Control;
                    }
                    else if (KeysCallback != null)
                    {
                        // A true result swallows the message; for example, S pressed while Ctrl is
                        // held passes Keys.S | Keys.Control.
                        return KeysCallback.Invoke(keyDownEvent | _ctrlKey);
                    }
                    break;
                case 0x0101: // Key up.
                    var keyUpEvent = (Keys)(int)m.WParam;
                    if (keyUpEvent == Keys.ControlKey)
                    {
                        _ctrlKey = Keys.None;
                    }
                    break;
            }
            return false;
        }

        #endregion
    }
}
