/*
 * Runs a short sequence of help pages, each a menu dialog, with at most one open at a time through
 * this class. LoadContent must run before Open, which shows the first page; UICallback then moves
 * between pages on next and back messages, whether from buttons or from Update's right-stick
 * handling. Finishing the last page sets the static ReadThisRun flag.
 */
using velralix;
using swg12Shared;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace telvavo
{
    public class HowToPlay
    {
        /// <summary>
        /// Static, so it is shared by all instances.
        /// </summary>
        public static bool ReadThisRun = false;
        private const int NbDialogs = 2;
        fgMenuDialog[] _dialog = new fgMenuDialog[NbDialogs];

        public void LoadContent()
        {
            for(int i = 0; i < NbDialogs; ++i)
            {
                // Page 0 loads "dlg/HTPPC" and later pages insert their 1-based number, e.g. page 1
                // loads "dlg/HTP2PC".
                string dlg_name = "dlg/HTP" + (i == 0 ? "" : (i + 1).ToString());
                dlg_name += "PC";

                _dialog[i] = fgGame.Get.Content.Load<fgMenuDialog>(dlg_name);
                _dialog[i].LoadContent();
            }
        }

        public void Open()
        {
            _dialog[0].Open(UICallback);
        }

        public bool IsOpen
        {
            get
            {
                return GetOpenDialog() != null;
            }
        }

        public fgMenuDialog GetOpenDialog()
        {
            // Returns the first open page in order, or null when the help is closed.
            for(int i = 0; i < NbDialogs; ++i)
            {
                if(_dialog[i].IsOpen)
                    return _dialog[i];
            }

            return null;
        }

        public void Update(float delta_time)
        {
            fgMenuDialog d = GetOpenDialog();
            if(d != null)
            {
                // The right stick pushed right or left pages through the open dialog by routing
                // through UICallback, the same path the on-screen buttons use.
                if(fgInput.Get.IsDirectionPressed(fgInput.EDir.RIGHT, fgInput.EPadItem.RStick))
                {
                    UICallback(d, "next");
                }
                else if(fgInput.Get.IsDirectionPressed(fgInput.EDir.LEFT, fgInput.EPadItem.RStick))
                {
                    UICallback(d, "back");
                }
            }
        }

        public bool UICallback(fgMenuDialog sender, string message)
        {
            // A sender that matches no page is treated as the first page.
            int index = 0;
            for(int i = 0; i < NbDialogs; ++i)
            {
                if(sender == _dialog[i])
                {
                    index = i;
                    break;
                }
            }

            if(message == "next")
            {
                sender.Close();

                // Next on the last page just closes the help and marks it as read.
                if(index < NbDialogs - 1)
                {
                    _dialog[index + 1].Open(UICallback);
                }
                else
                    ReadThisRun = true;

                return true;
            }
            else if(message == "back")
            {
                // Back on the first page keeps it open but still counts as handled.
                if(index > 0)
                {
                    sender.Close();
                    _dialog[index - 1].Open(UICallback);
                }

                return true;
            }

            return false;
        }
    }
}
