/*
 * Tells when a command posted with UIApplication.PostCommand has ended. Revit runs a posted command
 * once the add-in's own command has returned, and becomes idle again when the posted one ends: the
 * first Idling event after the monitor is made raises CommandEnded, once.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace LanvoRo.MultiLayout
{
    public class RevitCommandEndedMonitor
    {
        private readonly UIApplication _uiApp;

        public RevitCommandEndedMonitor(UIApplication uiApp)
        {
            _uiApp = uiApp;
            _uiApp.Idling += OnIdling;
        }

        public event EventHandler CommandEnded;

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            _uiApp.Idling -= OnIdling;
            CommandEnded?.Invoke(this, EventArgs.Empty);
        }
    }
}
