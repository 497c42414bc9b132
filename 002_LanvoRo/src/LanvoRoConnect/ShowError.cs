/*
 * Records an exception and displays it. Construction logs the exception to the app's log folder
 * and copies its text into static fields used by the usage report and the error window. Show then
 * opens a non-modal error window.
 */
using System;
using System.Net.Http;
using System.Windows;
using LanvoRo.SendError;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

namespace LanvoRo.LanvoRoConnect
{
    public class ShowError
    {
        public ShowError(Exception ex)
        {
            Logger.LogError(ex, AppConfig.Instance.Paths.LogPath);
            // Because this field is static, every later usage payload carries the full exception
            // text until another error replaces it.
            PluginActivityService.ReportError = ex.ToString();
            ErrorWindow.ErrorMessage = ex.Message;
            ErrorWindow.ErrorMessageDetail = PluginActivityService.ReportError;
        }

        public void Show()
        {
            var errorWindow = new ErrorWindow(AppConfig.Instance.AppName, AppConfig.AssemVersion, AppConfig.Instance.DllFolder, AppConfig.Instance.Paths.LogPath);
            errorWindow.Show();
        }
    }
}
