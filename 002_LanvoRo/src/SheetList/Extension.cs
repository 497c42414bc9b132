/*
 * Defines a natural-order string comparison and the row model for a sheet list.
 * StringLogicalComparer.Compare walks two strings side by side. It compares letters
 * case-insensitively and compares runs of digits by numeric value through CompareNum and
 * ScanNumEnd, which move the caller's indexes past each digit run. ViewExtensionSheet wraps a
 * ViewSheet with display text, icon paths, converted paper dimensions and an orientation marker,
 * and it raises property changes for selection and its symbol. GetSelectedViewExt maps a button
 * click inside a DataGrid row back to the matching item of the backing collection.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using LanvoRo.DataGridLib;
using LanvoRo.CustomMn;

namespace LanvoRo.SheetList
{
    /// <summary>
    /// Logical string comparer
    /// </summary>
    public class StringLogicalComparer
    {
        #region Public Methods
        /// <summary>
        /// Compare two strings logically.
        /// </summary>
        /// <param name="s1">The first string.</param>
        /// <param name="s2">The second string.</param>
        /// <returns>
        /// Less than zero if s1 is less than s2, zero
        /// if equal, and greater than zero if s1 is
        /// greater than s2.
        /// </returns>
        public static int Compare(string s1, string s2)
        {
            // a null string is always less than a real string...
            if (s1 == null && s2 == null)
            {
                return 0; // both are null so they're equal
            }
            else if (s1 == null)
            {
                return -1;
            }
            else if (s2 == null)
            {
                return 1;
            }

            // if both strings are empty, they're equal
            if (s1.Equals(string.Empty) && s2.Equals(string.Empty))
            {
                return 0;
            }

            // empty strings are always less than real strings
            if (s1.Equals(string.Empty))
            {
                return -1;
            }
            else if (s2.Equals(string.Empty))
            {
                return 1;
            }

            // a string starting with a letter or digit is greater than
            // one that starts with any other character
            bool alpha1 = char.IsLetterOrDigit(s1, 0);
            bool alpha2 = char.IsLetterOrDigit(s2, 0);

            // Only position 0 uses this rule, so "A1" sorts after "_A1" because '_' is not a
            // letter or digit; at later positions digits sort before letters and punctuation, as
            // handled in the loop below.
            if (alpha1 && !alpha2)
            {
                return 1;
            }
            else if (!alpha1 && alpha2)
            {
                return -1;
            }

            // Set up indexes to the first characters; the scanning and
            // comparison loop starts with the first characters.
            int i1 = 0;
            int i2 = 0;
            int result = 0;

            // On entry to each pass, i1 and i2 are valid indexes: the empty-string checks before
            // the loop and the bounds checks at the end of each pass guarantee this. The two
            // indexes advance together, except that CompareNum may move each one past digit runs
            // of different lengths.
            while (true)
            {
                // Are both characters digits?
                bool digit1 = char.IsDigit(s1, i1);
                bool digit2 = char.IsDigit(s2, i2);

                // Neither is a digit, character compare
                if (digit1 == false && digit2 == false)
                {
                    bool letter1 = char.IsLetter(s1, i1);
                    bool letter2 = char.IsLetter(s2, i2);

                    // Both letters or both non-letters?
                    if ((letter1 && letter2) || (!letter1 && !letter2))
                    {
                        if (letter1 && letter2)
                        {
                            // Letters compare case-insensitively, so "a" against "B" compares 'a'
                            // with 'b' and gives a negative result; equal letters fall through to
                            // the next position.
                            result = char.ToLower(s1[i1]).CompareTo(char.ToLower(s2[i2]));
                        }
                        else
                        {
                            // Two characters that are neither letters nor digits compare by their
                            // UTF-16 code values.
                            result = s1[i1].CompareTo(s2[i2]);
                        }

                        if (result != 0)
                        {
                            return result;
                        }
                    }
                    else if (letter1 && !letter2)
                    {
                        // At the same position, a letter sorts after a space or punctuation
                        // character.
                        return 1;
                    }
                    else if (!letter1 && letter2)
                    {
                        return -1;
                    }

                    // Move ahead to next chars
                }

                // Are both digits?
                else if (digit1 && digit2)
                {
                    // CompareNum compares whole digit runs as numbers and leaves i1 and i2 on the
                    // last digit of each run, so the shared increment below steps past them.
                    // Example: for "A2" against "A10", the significant lengths are 1 and 2, so the
                    // result is -1 and "A2" sorts first.
                    result = CompareNum(s1, ref i1, s2, ref i2);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    // When one side has a digit and the other does not, the digit side sorts
                    // first, so "A1" < "AB".
                    if (digit1)
                    {
                        return -1;
                    }
                    else if (digit2)
                    {
                        return 1;
                    }
                }

                i1++;
                i2++;

                // If one string runs out while every compared position was equal, the shorter one
                // is the lesser, so "Sheet" < "Sheet1".
                if (i1 >= s1.Length && i2 >= s2.Length)
                {
                    return 0;
                }
                else if (i1 >= s1.Length)
                {
                    return -1;
                }
                else if (i2 >= s2.Length)
                {
                    return 1;
                }
            }
        }
        #endregion Public Methods

        #region Helper Methods

        /// <summary>
        /// Compare_nums the specified s1.
        /// </summary>
        /// <param name="s1">The s1.</param>
        /// <param name="i1">The i1.</param>
        /// <param name="s2">The s2.</param>
        /// <param name="i2">The i2.</param>
        /// <returns>result</returns>
        private static int CompareNum(string s1, ref int i1, string s2, ref int i2)
        {
            // ScanNumEnd fills these: nz1 and nz2 become the index of the first non-zero digit,
            // and end1 and end2 the index just past each digit run.
            int nz1 = i1;
            int nz2 = i2;
            int end1 = i1;
            int end2 = i2;

            ScanNumEnd(s1, i1, ref end1, ref nz1);
            ScanNumEnd(s2, i2, ref end2, ref nz2);
            int start1 = i1;
            // Each index is left on the last digit of its run, so that Compare's shared increment
            // moves past the run.
            i1 = end1 - 1;
            int start2 = i2;
            i2 = end2 - 1;

            // The significant length ignores leading zeros, so "007" and "7" both have length 1,
            // and an all-zero run such as "000" has length 0.
            int nzlen1 = end1 - nz1;
            int nzlen2 = end2 - nz2;

            // if lengths are different, the longer one is bigger
            // the one that goes furthest forward in the string when
            // scanning left to right is bigger
            if (nzlen1 < nzlen2)
            {
                return -1;
            }
            else if (nzlen1 > nzlen2)
            {
                return 1;
            }

            // With equal significant lengths, the digits are compared from the first non-zero
            // digit, and the first difference decides, as in "42" against "47". Bounding the loop
            // by i1 alone works because both runs have the same significant length here.
            for (int c1 = nz1, c2 = nz2; c1 <= i1; c1++, c2++)
            {
                int result = s1[c1].CompareTo(s2[c2]);
                if (result != 0)
                {
                    return result;
                }
            }

            // the lengths of the digit runs were the same, and the characters
            // are the same, but it's possible that one has more leading zeros
            // than the other (e.g. "0000003" vs. "03"), so we'll use the longer
            // one as the lesser, and if they're the same length (e.g. "0003"
            // vs. "0003"), we'll return them as being equal
            int len1 = end1 - start1;
            int len2 = end2 - start2;
            if (len1 == len2)
            {
                return 0;
            }
            else if (len1 > len2)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Scans the num end.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="nz_start">The nz start.</param>
        private static void ScanNumEnd(string s, int start, ref int end, ref int nz_start)
        {
            // Precondition: s[start] is a digit. nz_start moves over leading '0' characters until
            // the first other digit, and end moves over every digit.
            nz_start = start;
            end = start;
            bool counting_zeros = true;
            while (char.IsDigit(s, end))
            {
                if (counting_zeros && s[end].Equals('0'))
                {
                    ++nz_start;
                }
                else
                {
                    counting_zeros = false;
                }

                ++end;

                // Stopping at the end of the string keeps char.IsDigit from being called past the
                // last index; end then equals s.Length.
                if (end >= s.Length)
                {
                    return;
                }
            }
        }
    }
    #endregion Helper Methods

    #region ViewExtensionSheet

    /// <summary>
    /// One sheet row of the list: it wraps a ViewSheet and carries the texts, icon paths and paper
    /// data that the grid shows.
    /// </summary>
    public class ViewExtensionSheet : LanvoRo.Support.ViewModelBase
    {
        #region Public Properties / Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewExtensionSheet"/> class.
        /// </summary>
        /// <param name="v">The v.</param>
        public ViewExtensionSheet(ViewSheet v)
        {
            // This constructor leaves SheetName unset, PaperSize as "Unknown", both paper
            // dimensions at 0 and OrientationStt as "X".
            View = v;
            SheetNumber = v.SheetNumber;
            ElementId = v.Id;
            Name = v.SheetNumber + " - " + v.Name;
            IsSelected = false;
            ImageDel = Path.Combine(AppConfig.Instance.ImageFolder, "remove-32.png");
            Symbol = ">";
        }

        public ViewExtensionSheet(ViewSheet v, string paperSize, double height, double width)
        {
            View = v;
            SheetNumber = v.SheetNumber;
            SheetName = v.Name;
            ElementId = v.Id;
            // Name joins the sheet number and the sheet name, so sheet "A101" named "Plan" gives
            // "A101 - Plan".
            Name = v.SheetNumber + " - " + v.Name;
            IsSelected = false;
            ImageDel = Path.Combine(AppConfig.Instance.ImageFolder, "remove-32.png");
            Symbol = ">";
            PaperSize = paperSize;
            // Both dimensions must be positive. Otherwise the paper stays 0 by 0, OrientationStt
            // stays "X" and the close icon marks the size as unknown.
            if (height > 0 && width > 0)
            {
                // Height and width are passed through MNUnitUtils.FeetToMm before they are stored.
                PaperHeight = MNUnitUtils.FeetToMm(height);
                PaperWidth = MNUnitUtils.FeetToMm(width);

                // A sheet whose width equals its height falls to the portrait branch.
                if (width > height)
                {
                    OrientationPath = new System.Uri(Path.Combine(AppConfig.Instance.ImageFolder, "page-landscape.png"));
                    OrientationStt = "L";
                }
                else
                {
                    OrientationPath = new System.Uri(Path.Combine(AppConfig.Instance.ImageFolder, "page-portrait.png"));
                    OrientationStt = "P";
                }
            }
            else
            {
                OrientationPath = new System.Uri(Path.Combine(AppConfig.Instance.ImageFolder,
                    "close-48.png"));
            }
        }

        /// <summary>
        /// Gets or sets the view.
        /// </summary>
        public ViewSheet View { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the sheet number.
        /// </summary>
        public string SheetNumber { get; set; }

        /// <summary>
        /// Gets or sets the name of the sheet.
        /// </summary>
        public string SheetName { get; set; }

        public string Scale { get; set; }

        public double PaperWidth { get; }

        public double PaperHeight { get; }

        public System.Uri OrientationPath { get; set; }


        public string ImageDel { get; set; }

        /// <summary>
        /// IsSelected and Symbol raise OnPropertyChanged, so bound grid cells refresh when code
        /// changes them.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        private string _symbol;
        public string Symbol
        {
            get => _symbol;
            set { _symbol = value; OnPropertyChanged("Symbol"); }
        }

        public ElementId ElementId;
        public string PaperSize { get; set; } = "Unknown";

        // Trục hoành, nếu width > height thì là landscape, nếu width < height là portrait
        public string OrientationStt { get; } = "X";

        #endregion

        /// <summary>
        /// Gets the selected dataGrid.
        /// </summary>
        /// <param name="dataGrid">The dataGrid.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="prExtList">The pr ext list.</param>
        /// <returns>PrintSheetExtension</returns>
        public static ViewExtensionSheet GetSelectedViewExt(DataGrid dataGrid, object sender
            , ObservableCollection<ViewExtensionSheet> prExtList)
        {
            // GetParent walks up from the clicked button to its DataGridRow. The row item's
            // position in dataGrid.Items is then used as an index into prExtList, so the list must
            // be in the same order as the grid's items.
            DataGridRow dataGridRow = ((Button)sender).GetParent<DataGridRow>();
            int rowIndex = dataGrid.Items.IndexOf(dataGridRow.Item);
            return prExtList[rowIndex];
        }
    }
    #endregion ViewExtensionSheet
}
