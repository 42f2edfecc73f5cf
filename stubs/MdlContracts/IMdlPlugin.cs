/*
 * Stand-in for the host program's setup-panel contract, MdlContracts.IMdlPlugin: the host creates
 * the plug-in, hands OnPanelLoad the panel's stored message text, shows GetControl() on its page,
 * keeps the text OnPanelSave() gives back, and disposes the plug-in when the page closes. Only the
 * members a plug-in implements are here.
 */
using System;
using System.Windows.Forms;

namespace MdlContracts
{
    public interface IMdlPlugin : IDisposable
    {
        void OnPanelLoad(string parameters);

        string OnPanelSave();

        Control GetControl();
    }
}
