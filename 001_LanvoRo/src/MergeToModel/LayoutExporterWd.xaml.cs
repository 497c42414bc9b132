/*
 * Settings dialog shown before an interactive export: it collects a template file and one of three
 * scale options and saves them. It starts from acadiso.dwt in AutoCAD's template folder, then
 * overwrites the fields with the last saved choices from the ScaleSettings file. OK writes the
 * choices to two files: the scale-list file, which LayoutExporter reads again right after the
 * dialog closes, and ScaleSettings, so the next dialog opens with them filled in.
 */
using System;
using System.IO;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Microsoft.Win32;
using LanvoRo.Lib;
using LanvoRo.Localization;
using LanvoRo.LanvoRoMessageBox;
using Newtonsoft.Json;

namespace LanvoRo.MergeToModel
{
    public partial class LayoutExporterWd : Window
    {
        /// <summary>
        /// The order matters: the default path is set first so saved settings can replace it, and
        /// the template name label is computed last from whichever path remains.
        /// </summary>
        public LayoutExporterWd()
        {
            InitializeComponent();

            Icon = AppConfig.Instance.IconWindow;

            SetupLanguage();
            SetDefaultTemplatePath();
            ReadLayoutScaleInfo();

            if (File.Exists(txtTemplatePath.Text))
            {
                TempName.Text = Path.GetFileName(txtTemplatePath.Text);
                TempName.Visibility = Visibility.Visible;
            }
            else
            {
                TempName.Visibility = Visibility.Collapsed;
            }
        }

        private void SetupLanguage()
        {
            this.Title = TranslationManager.Translate("Ex_WinTitle", "Layout to Model Converter Settings");
            lblTemplate.Content = TranslationManager.Translate("Ex_LblTemplate", "AutoCAD Template File (.dwt):");
            btnBrowse.Content = TranslationManager.Translate("Ex_BtnBrowse", "Browse...");
            grpScaleOptions.Header = TranslationManager.Translate("Ex_GrpScale", "Conversion Scale Options");

            rbScaleAsIndicatedMin.Content = TranslationManager.Translate("Ex_RbScaleMin",
                "Scale model based on layout (Default Min Scale if 'As Indicated')");
            rbScaleAsIndicatedMin.ToolTip = TranslationManager.Translate("Ex_RbScaleMin_TT",
                "Uses layout scale for conversion. If multiple scales exist the smallest available scale will be used.");

            rbKeep1to1.Content = TranslationManager.Translate("Ex_Rb1to1", "Keep layout scale at 1:1 in model space");
            rbKeep1to1.ToolTip = TranslationManager.Translate("Ex_Rb1to1_TT",
                "Objects in model space will have the exact same size as they appear on the layout paper.");

            rbScaleAsIndicated1to1.Content = TranslationManager.Translate("Ex_RbScale1to1",
                "Scale model based on layout (Default 1:1 if 'As Indicated')");
            rbScaleAsIndicated1to1.ToolTip = TranslationManager.Translate("Ex_RbScale1to1_TT",
                "Uses layout scale for conversion. If multiple scales exist 1:1 will be used as the fallback.");

            btnOK.Content = TranslationManager.Translate("Common_BtnOK", "OK");
            btnCancel.Content = TranslationManager.Translate("Common_BtnCancel", "CANCEL");
        }

        private void SetDefaultTemplatePath()
        {
            string templatePath =
                HostApplicationServices.Current.GetEnvironmentVariable("TemplatePath");

            // If the file is not in the template folder, the text box falls back to the bare file
            // name with no folder.
            string defaultFile = Path.Combine(templatePath, "acadiso.dwt");

            if (File.Exists(defaultFile))
            {
                txtTemplatePath.Text = defaultFile;
            }
            else
            {
                txtTemplatePath.Text = "acadiso.dwt";
            }
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "AutoCAD Template (*.dwt)|*.dwt";
            openFileDialog.Title = "Select AutoCAD Template File";

            if (openFileDialog.ShowDialog() == true)
            {
                txtTemplatePath.Text = openFileDialog.FileName;
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty path is rejected here; a path to a file that does not exist still
            // passes.
            string templatePath = txtTemplatePath.Text.Trim();

            if (string.IsNullOrEmpty(templatePath))
            {
                MyMsgBox.Show(
                    "The selected template file does not exist.\nPlease select a valid .dwt file before proceeding.",
                    "Invalid Template Path",
                    MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }

            // Both files are written before DialogResult is set, so the exporter's read right
            // after ShowDialog returns sees the new choices.
            WriteLayoutScaleInfo();
            WriteLayoutScaleSettings();

            this.DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        
        /// <summary>
        /// A missing or malformed file is ignored silently, leaving the defaults set by the
        /// constructor; the three radio buttons are set from the three saved booleans.
        /// </summary>
        private void ReadLayoutScaleInfo()
        {
            try
            {
                string jsonString = File.ReadAllText(AcadAppFolder.ScaleSettings);
                LayoutScaleInfo settings = JsonConvert.DeserializeObject<LayoutScaleInfo>(jsonString);
                txtTemplatePath.Text = settings.TemplatePath;
                rbScaleAsIndicated1to1.IsChecked = settings.GetExactScale;
                rbKeep1to1.IsChecked = settings.KeepLayoutScale;
                rbScaleAsIndicatedMin.IsChecked = settings.ForceScale;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// IsAuto true lets a later ExportAllLayouts skip this dialog; the exporter writes it back
        /// as false when it saves the scales.
        /// </summary>
        private void WriteLayoutScaleInfo()
        {
            LayoutScaleInfo settings = new LayoutScaleInfo()
            {
                GetExactScale = rbScaleAsIndicated1to1.IsChecked == true,
                ForceScale = rbScaleAsIndicatedMin.IsChecked == true,
                KeepLayoutScale = rbKeep1to1.IsChecked == true,
                TemplatePath = txtTemplatePath.Text,
                IsAuto = true
            };

            string jsonString = JsonConvert.SerializeObject(settings, Formatting.Indented);

            File.WriteAllText(AcadAppFolder.ScaleList, jsonString);
        }

        /// <summary>
        /// Same content as the scale-list write, but saved to ScaleSettings, which this dialog
        /// reads in its constructor to prefill the next session.
        /// </summary>
        private void WriteLayoutScaleSettings()
        {
            LayoutScaleInfo settings = new LayoutScaleInfo()
            {
                GetExactScale = rbScaleAsIndicated1to1.IsChecked == true,
                ForceScale = rbScaleAsIndicatedMin.IsChecked == true,
                KeepLayoutScale = rbKeep1to1.IsChecked == true,
                TemplatePath = txtTemplatePath.Text,
                IsAuto = true
            };

            string jsonString = JsonConvert.SerializeObject(settings, Formatting.Indented);

            File.WriteAllText(AcadAppFolder.ScaleSettings, jsonString);
        }
    }
}
