using System.Windows;
using System.Windows.Controls;


using LanvoRo.LanvoRoMessageBox;
namespace LanvoRo.Localization
{
    public partial class LanguageSelectorWd : Window
    {
        private string? _selectedLangCode = null;
        private readonly string? _originalLangCode = null; // Nhớ ngôn ngữ gốc

        public LanguageSelectorWd()
        {
            InitializeComponent();
            this.Icon = AppConfig.Instance.IconWindow;

            // 1. Load ngôn ngữ hiện tại và lưu lại để so sánh
            _originalLangCode = LanguageConfigHelper.LoadLanguage();
            // Checking the saved language here also raises Language_Checked. Pressing OK without a
            // change therefore closes without saving.
            SetCurrentLanguage(_originalLangCode);
        }

        private void SetCurrentLanguage(string langCode)
        {
            if (string.IsNullOrEmpty(langCode)) return;

            foreach (var child in LanguageStackPanel.Children)
            {
                if (child is RadioButton rb && rb.Tag != null)
                {
                    // Tags are compared exactly and case-sensitively, so a saved code that differs
                    // only in case checks no button.
                    if (rb.Tag.ToString() == langCode)
                    {
                        rb.IsChecked = true;
                        _selectedLangCode = langCode;
                        break;
                    }
                }
            }
        }

        private void Language_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton rb)
            {
                // This relies on every button in the XAML having a Tag.
                _selectedLangCode = rb.Tag.ToString();
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // 2. Không làm gì nếu không chọn gì hoặc ngôn ngữ không đổi
            if (string.IsNullOrEmpty(_selectedLangCode) || _selectedLangCode == _originalLangCode)
            {
                Close();
                return;
            }

            // Only the file changes here. The loaded translations stay until a restart, which is
            // why the message follows; a file that could not be written asks for none.
            if (!LanguageConfigHelper.SaveLanguage(_selectedLangCode)) return;
            var restartMessage = GetRestartMessage(_selectedLangCode);

            Hide(); // Ẩn đi 1 chút

            MyMsgBox.Show(restartMessage,
                "LanvoRo Revit Plugin",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            Close();
        }

        private string GetRestartMessage(string language)
        {
            // The message is shown in the newly picked language. en-US and any unknown code get
            // English.
            return language switch
            {
                "es-ES" => "Por favor, reinicie el programa para que el cambio de idioma surta efecto.",
                "fr-FR" => "Veuillez redémarrer le programme pour que le changement de langue prenne effet.",
                "zh-CN" => "请重启程序以使语言更改生效。",
                "zh-TW" => "請重新啟動程式以使語言變更生效。",
                "pt-BR" => "Por favor, reinicie o programa para que a alteração de idioma tenha efeito.",
                "ar-SA" => "يرجى إعادة تشغيل البرنامج حتى يسري تغيير اللغة.",
                "vi-VN" => "Vui lòng khởi động lại chương trình để thay đổi ngôn ngữ có hiệu lực.",
                _ => "Please restart the program for the language change to take effect."
            };
        }
    }
}
