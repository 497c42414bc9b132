/*
 * Fills a borderless pricing window with translated labels, then adds fetched prices and a status
 * line once it loads, and turns plan or contact clicks into browser launches that close the
 * window. The constructor builds the XAML tree and sets every label before the window shows. The
 * Loaded handler runs afterwards and may replace the status text set earlier. All three plan cards
 * share one set of feature strings, and XAML wires each card's button to its own purchase handler.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanvoRo.LicenseManager.PricingTableFolder;

namespace LicenseManagerForRvt.PricingTableFolder
{
    public partial class PricingTable : Window
    {
        public PricingTable()
        {
            // InitializeComponent is what assigns the named elements, so SetupLanguage must run
            // after it or every field it writes would be null.
            InitializeComponent();
            SetupLanguage();

            // Lets the title-less window be dragged from anywhere; DragMove throws when the left
            // button is no longer down, and the exception is swallowed so the click does nothing.
            MouseLeftButtonDown += (s,e) => { try { DragMove(); } catch { } };
        }

        private void SetupLanguage()
        {
            WdPricingTable.Title = LanvoRo.Localization.TranslationManager.Translate("Title_PricingPlans", "Pricing Plans");
            txtHeaderUpgrade.Text = LanvoRo.Localization.TranslationManager.Translate("Header_UpgradePlan", "Upgrade your plan");
            // This status line stays unless the Loaded handler gets price data and overwrites it.
            Status.Text = LanvoRo.Localization.TranslationManager.Translate("Txt_ChooseBestLicense", "Choose the best license for your needs");

            txtPlanPro.Text = LanvoRo.Localization.TranslationManager.Translate("Plan_Professional", "Professional");
            txt3Users.Text = LanvoRo.Localization.TranslationManager.Translate("Txt_3Users", "3 Users");
            txtDescPro.Text = LanvoRo.Localization.TranslationManager.Translate("Desc_Professional", "Best value for small teams");
            btnChoosePro.Content = LanvoRo.Localization.TranslationManager.Translate("Btn_ChooseProfessional", "Choose Professional");

            txtPlanBasic.Text = LanvoRo.Localization.TranslationManager.Translate("Plan_Basic", "Basic");
            txtPopular.Text = LanvoRo.Localization.TranslationManager.Translate("Txt_Popular", "POPULAR");
            txt1User.Text = LanvoRo.Localization.TranslationManager.Translate("Txt_SingleUser", "Single User");
            txtDescBasic.Text = LanvoRo.Localization.TranslationManager.Translate("Desc_Basic", "Perfect for all");
            btnChooseBasic.Content = LanvoRo.Localization.TranslationManager.Translate("Btn_ChooseBasic", "Choose Basic");

            txtPlanBiz.Text = LanvoRo.Localization.TranslationManager.Translate("Plan_Business", "Business");
            txt15Users.Text = LanvoRo.Localization.TranslationManager.Translate("Txt_15Users", "15 Users");
            txtDescBiz.Text = LanvoRo.Localization.TranslationManager.Translate("Desc_Business", "Scale for larger groups");
            btnChooseBiz.Content = LanvoRo.Localization.TranslationManager.Translate("Btn_ChooseBusiness", "Choose Business");

            string perYear = LanvoRo.Localization.TranslationManager.Translate("Txt_PerYear", "/year");
            txtPerYearPro.Text = perYear;
            txtPerYearBasic.Text = perYear;
            txtPerYearBiz.Text = perYear;

            // Each feature label is looked up once and reused on all three cards, so every tier
            // lists the same six features in the same order.
            string fMerge = LanvoRo.Localization.TranslationManager.Translate("Feat_MergeLayouts", "Merge Layouts");
            string fModel = LanvoRo.Localization.TranslationManager.Translate("Feat_MergeModel", "Merge Model");
            string fOle = LanvoRo.Localization.TranslationManager.Translate("Feat_ConvertOLE", "Convert OLE");
            string fSheets = LanvoRo.Localization.TranslationManager.Translate("Feat_CreateSheetSets", "Create Sheet Sets");
            string fPrint = LanvoRo.Localization.TranslationManager.Translate("Feat_BatchPrint", "Batch Print");
            string fUpdates = LanvoRo.Localization.TranslationManager.Translate("Feat_Updates", "Updates");

            txtProFeat1.Text = fMerge; txtProFeat2.Text = fModel; txtProFeat3.Text = fOle;
            txtProFeat4.Text = fSheets; txtProFeat5.Text = fPrint; txtProFeat6.Text = fUpdates;

            txtBasicFeat1.Text = fMerge; txtBasicFeat2.Text = fModel; txtBasicFeat3.Text = fOle;
            txtBasicFeat4.Text = fSheets; txtBasicFeat5.Text = fPrint; txtBasicFeat6.Text = fUpdates;

            txtBizFeat1.Text = fMerge; txtBizFeat2.Text = fModel; txtBizFeat3.Text = fOle;
            txtBizFeat4.Text = fSheets; txtBizFeat5.Text = fPrint; txtBizFeat6.Text = fUpdates;

            txtNeedMoreSeats.Text = LanvoRo.Localization.TranslationManager.Translate("Txt_NeedMoreSeats", "Need more seats?");
            txtContactMe.Text = LanvoRo.Localization.TranslationManager.Translate("Txt_ContactMe", "Contact me for a custom plan");
        }

        /// <summary>
        /// XAML wires this to the Basic (single user) card; Buy_3Click serves Professional and
        /// Buy_10Click serves Business, whose page is the 15-seat one.
        /// </summary>
        private void Buy_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute must be true for a web address, because .NET defaults it to false
            // and would try to run the address as a program rather than open it in the default
            // browser.
            Process.Start(new ProcessStartInfo("https://shop.example/product/export-sheets-to-dwg/") { UseShellExecute = true });
            Close();
        }

        private void Buy_3Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://shop.example/product/export-sheets-to-dwg-3pcs/"){UseShellExecute = true});
            Close();
        }

        private void Buy_10Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://shop.example/product/export-sheets-to-dwg-15-pcs/"){UseShellExecute = true});
            Close();
        }
        
        /// <summary>
        /// Takes MouseButtonEventArgs because it handles MouseDown on the contact TextBlock rather
        /// than a button Click, so any mouse button triggers it.
        /// </summary>
        private void ContactUs_Click(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://shop.example/contact/") { UseShellExecute = true });
            Close();
        }
        
        /// <summary>
        /// Event handlers take the async void form, and the code resumes on the UI thread after the
        /// await, so it can set the TextBlocks directly.
        /// </summary>
        private async void PricingTable_OnLoaded(object sender, RoutedEventArgs e)
        {
            var checkPrice = new CheckPrice();
            var priceInfo = await checkPrice.CheckPriceInfo();

            // With no price data, the price blocks keep their empty XAML text and the translated
            // status stays.
            if (priceInfo != null)
            {
                // oneUser goes to the Basic card, threeUsers to Professional and fifteenUsers to
                // Business.
                OneUser.Text = priceInfo.oneUser;
                ThreeUser.Text = priceInfo.threeUsers;
                FifteenUser.Text = priceInfo.fifteenUsers;
                Status.Text = priceInfo.status;
            }
        }

        /// <summary>
        /// WindowStyle None removes the system close button, so this is the only close control.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e) => Close();
        
    }
}
