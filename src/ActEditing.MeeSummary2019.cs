/*
 * Builds a Word document from a .dot template for one Act and leaves it open in Word. The one
 * method starts its own Word instance and adds a document based on the template from the working
 * directory's Templates folder. It then replaces bracketed markers such as [0] or [53] one after
 * another, each time searching the whole first section. Long purpose and conclusion texts are
 * first cut into pieces of at most 255 characters, one piece per marker, and only the last piece
 * of each text may run longer. Between the header markers and the conclusion markers it fills the
 * first table with one row per expertise. On any exception it closes the document unsaved, quits
 * Word and rethrows; on success it only makes Word visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;



namespace ActsExpertise
{
    /// <summary>
    /// Interaction logic for ActEditing.xaml
    /// </summary>
    public partial class ActEditing : Window
    {
        /// <summary>
        /// Fills the template from act and shows the result in Word; nothing is returned.
        /// act.Expert, act.MedOrg, act.MedDoc, act.Director, act.Expertises and each expertise's
        /// Event are read without null checks, so they must be set. Year/Month and YearEnd/MonthEnd
        /// must form valid dates, because they go into DateTime constructors. Any exception raised
        /// after Word has started, including one from those reads, is handled by the catch at the
        /// end, which shuts Word down before passing the exception on.
        /// </summary>
        public void мээ_сводный_2019(Act act)
        {
            var p = PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month);

            // Starts a separate Word application through COM interop. An application created this
            // way stays hidden until Visible is set at the very end. It is created before the try,
            // so if Word cannot be started the exception goes straight to the caller and there is
            // nothing to clean up.
            Microsoft.Office.Interop.Word._Application WordApp = new Microsoft.Office.Interop.Word.Application();
            // Stays null until Documents.Add succeeds. The catch tests it, so a failure before the
            // document exists, such as a missing template, only quits Word and does not call
            // Close.
            Microsoft.Office.Interop.Word._Document WordDoc = null;
            // Missing.Value marks an omitted optional COM argument. It is passed by ref to Close
            // and Quit in the catch, so Word uses its own defaults for those arguments.
            object Nothing = System.Reflection.Missing.Value;
            // This false is the first argument of Document.Close in the catch. That position is
            // SaveChanges, so a half-filled document is closed without being saved.
            object LockComments = false;
            // Every step that touches the document runs inside this try. An error in any of them,
            // whether in cutting the texts, a Find call, a table cell or a date built from invalid
            // numbers, leads to the same cleanup in the catch.
            try
            {
                // Up to 24 of these slots receive consecutive pieces of act.Conclusion. A slot
                // that gets nothing keeps "" and later replaces its marker with empty text, so
                // unused markers vanish from the document. Slots 1 to 23 never hold more than 255
                // characters. Only slot 24 can be longer, and only for texts longer than 5865
                // characters.
                string Conclusion_1 = "";
                string Conclusion_2 = "";
                string Conclusion_3 = "";
                string Conclusion_4 = "";
                string Conclusion_5 = "";
                string Conclusion_6 = "";
                string Conclusion_7 = "";
                string Conclusion_8 = "";
                string Conclusion_9 = "";
                string Conclusion_10 = "";
                string Conclusion_11 = "";
                string Conclusion_12 = "";
                string Conclusion_13 = "";
                string Conclusion_14 = "";
                string Conclusion_15 = "";
                string Conclusion_16 = "";
                string Conclusion_17 = "";
                string Conclusion_18 = "";
                string Conclusion_19 = "";
                string Conclusion_20 = "";
                string Conclusion_21 = "";
                string Conclusion_22 = "";
                string Conclusion_23 = "";
                string Conclusion_24 = "";
                string Conclusion_25 = "";
                // Conclusion_25 and Conclusion_26 are given no piece by the splitting code; they
                // are only read when markers [17] and [18] are replaced.
                string Conclusion_26 = "";



                // The purpose text fills two template slots, [3] and [4]. The first slot takes at
                // most 255 characters and the second takes the whole rest, written in steps when it
                // is longer than that.
                string PurposeExp_1 = "";
                // Gets the part of the purpose after the first 255 characters. For example, a
                // 300-character purpose puts 255 characters in PurposeExp_1 and the remaining 45
                // here. It stays "" for a null purpose or one of 255 characters or fewer, and in
                // that case the empty string still goes to WriteAllButLastPiece for [4].
                string PurposeExp_2 = "";

                // With a null purpose both parts stay "", so [3] is replaced with empty text and
                // the helper for [4] gets an empty string.
                if (act.PurposeExp != null)
                {
                    // The test is strict. A purpose of exactly 255 characters goes to the else
                    // branch and stays whole in PurposeExp_1, leaving PurposeExp_2 empty.
                    if (act.PurposeExp.Length > 255)
                    {
                        // Takes characters 0 to 254. The guard ensures the text has at least 256
                        // characters, so this call stays in range.
                        PurposeExp_1 = act.PurposeExp.Substring(0, 255);
                        // Takes everything from index 255 to the end with no upper limit, so this
                        // part can be of any length.
                        PurposeExp_2 = act.PurposeExp.Substring(255);
                    }
                    else
                    {
                        // Here the text has 0 to 255 characters, so it fits a single replacement.
                        // An empty purpose simply clears [3].
                        PurposeExp_1 = act.PurposeExp;

                    }
                }

                // With a null conclusion every slot stays "". Markers [23] to [52] are replaced
                // with empty text, and the helper for [53] receives an empty string.
                if (act.Conclusion != null)
                {
                    // This branch is for texts longer than 5865 (23 × 255). Conclusion_24 gets
                    // everything from index 5865 on, so only this last piece can be longer than
                    // 255; it is then written in steps.
                    if (act.Conclusion.Length > 5865)
                    {
                        // The branches test falling multiples of 255 (5865, 5610 and so on down to
                        // 255), and the first one that matches wins. So each branch knows exactly
                        // how many full 255-character pieces the text holds. The guard also keeps
                        // every fixed Substring(start, 255) call in range: the last fixed piece
                        // here ends at index 5864, which exists because the length exceeds 5865.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        Conclusion_14 = act.Conclusion.Substring(3315, 255);
                        Conclusion_15 = act.Conclusion.Substring(3570, 255);
                        Conclusion_16 = act.Conclusion.Substring(3825, 255);
                        Conclusion_17 = act.Conclusion.Substring(4080, 255);
                        Conclusion_18 = act.Conclusion.Substring(4335, 255);
                        Conclusion_19 = act.Conclusion.Substring(4590, 255);
                        Conclusion_20 = act.Conclusion.Substring(4845, 255);
                        Conclusion_21 = act.Conclusion.Substring(5100, 255);
                        Conclusion_22 = act.Conclusion.Substring(5355, 255);
                        Conclusion_23 = act.Conclusion.Substring(5610, 255);
                        // Worked example: a 6000-character conclusion fills slots 1 to 23 with 255
                        // characters each and leaves 6000 − 5865 = 135 characters here. A
                        // 9000-character one leaves 3135 characters, and only WriteAllButLastPiece
                        // at [53] deals with a piece that long.
                        Conclusion_24 = act.Conclusion.Substring(5865);


                    }
                    else if (act.Conclusion.Length > 5610)
                    {
                        // Lengths 5611 to 5865 land in this branch. They give 22 full pieces plus
                        // a tail in slot 23, so slot 24 stays empty.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        Conclusion_14 = act.Conclusion.Substring(3315, 255);
                        Conclusion_15 = act.Conclusion.Substring(3570, 255);
                        Conclusion_16 = act.Conclusion.Substring(3825, 255);
                        Conclusion_17 = act.Conclusion.Substring(4080, 255);
                        Conclusion_18 = act.Conclusion.Substring(4335, 255);
                        Conclusion_19 = act.Conclusion.Substring(4590, 255);
                        Conclusion_20 = act.Conclusion.Substring(4845, 255);
                        Conclusion_21 = act.Conclusion.Substring(5100, 255);
                        Conclusion_22 = act.Conclusion.Substring(5355, 255);
                        // The tail here has 1 to 255 characters. A text of exactly 5865 characters
                        // gives a full 255 here, because 5865 fails the strict test of the branch
                        // before.
                        Conclusion_23 = act.Conclusion.Substring(5610);


                    }
                    else if (act.Conclusion.Length > 5355)
                    {
                        // Lengths 5356 to 5610 take this branch, so slots 23 and 24 stay empty.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        Conclusion_14 = act.Conclusion.Substring(3315, 255);
                        Conclusion_15 = act.Conclusion.Substring(3570, 255);
                        Conclusion_16 = act.Conclusion.Substring(3825, 255);
                        Conclusion_17 = act.Conclusion.Substring(4080, 255);
                        Conclusion_18 = act.Conclusion.Substring(4335, 255);
                        Conclusion_19 = act.Conclusion.Substring(4590, 255);
                        Conclusion_20 = act.Conclusion.Substring(4845, 255);
                        Conclusion_21 = act.Conclusion.Substring(5100, 255);
                        // Example: a 5400-character conclusion leaves 5400 − 5355 = 45 characters
                        // in slot 22.
                        Conclusion_22 = act.Conclusion.Substring(5355);
                    }
                    else if (act.Conclusion.Length > 5100)
                    {
                        // Lengths 5101 to 5355 end with their tail in slot 21. Every slot above 21
                        // keeps "".
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        Conclusion_14 = act.Conclusion.Substring(3315, 255);
                        Conclusion_15 = act.Conclusion.Substring(3570, 255);
                        Conclusion_16 = act.Conclusion.Substring(3825, 255);
                        Conclusion_17 = act.Conclusion.Substring(4080, 255);
                        Conclusion_18 = act.Conclusion.Substring(4335, 255);
                        Conclusion_19 = act.Conclusion.Substring(4590, 255);
                        Conclusion_20 = act.Conclusion.Substring(4845, 255);
                        // The tail starts at index 5100 = 20 × 255. A 5355-character text puts
                        // exactly 255 characters here.
                        Conclusion_21 = act.Conclusion.Substring(5100);

                    }
                    else if (act.Conclusion.Length > 4845)
                    {
                        // Lengths 4846 to 5100: 19 full pieces, then the tail in slot 20.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        Conclusion_14 = act.Conclusion.Substring(3315, 255);
                        Conclusion_15 = act.Conclusion.Substring(3570, 255);
                        Conclusion_16 = act.Conclusion.Substring(3825, 255);
                        Conclusion_17 = act.Conclusion.Substring(4080, 255);
                        Conclusion_18 = act.Conclusion.Substring(4335, 255);
                        Conclusion_19 = act.Conclusion.Substring(4590, 255);
                        // Example: a 5000-character text puts 155 characters here, from index 4845
                        // to 4999.
                        Conclusion_20 = act.Conclusion.Substring(4845);

                    }
                    else if (act.Conclusion.Length > 4590)
                    {
                        // Lengths 4591 to 4845: 18 full pieces, then the tail in slot 19.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        Conclusion_14 = act.Conclusion.Substring(3315, 255);
                        Conclusion_15 = act.Conclusion.Substring(3570, 255);
                        Conclusion_16 = act.Conclusion.Substring(3825, 255);
                        Conclusion_17 = act.Conclusion.Substring(4080, 255);
                        Conclusion_18 = act.Conclusion.Substring(4335, 255);
                        // Example: a 4600-character text leaves only 10 characters for slot 19.
                        Conclusion_19 = act.Conclusion.Substring(4590);

                    }
                    else if (act.Conclusion.Length > 4335)
                    {
                        // Lengths 4336 to 4590: 17 full pieces, then the tail in slot 18.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        Conclusion_14 = act.Conclusion.Substring(3315, 255);
                        Conclusion_15 = act.Conclusion.Substring(3570, 255);
                        Conclusion_16 = act.Conclusion.Substring(3825, 255);
                        Conclusion_17 = act.Conclusion.Substring(4080, 255);
                        // The tail starts at index 4335 = 17 × 255 and holds 1 to 255 characters.
                        Conclusion_18 = act.Conclusion.Substring(4335);

                    }
                    else if (act.Conclusion.Length > 4080)
                    {
                        // Lengths 4081 to 4335: 16 full pieces, then the tail in slot 17.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        Conclusion_14 = act.Conclusion.Substring(3315, 255);
                        Conclusion_15 = act.Conclusion.Substring(3570, 255);
                        Conclusion_16 = act.Conclusion.Substring(3825, 255);
                        // Example: 4200 characters leave 4200 − 4080 = 120 here.
                        Conclusion_17 = act.Conclusion.Substring(4080);

                    }
                    else if (act.Conclusion.Length > 3825)
                    {
                        // Lengths 3826 to 4080: 15 full pieces, then the tail in slot 16.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        Conclusion_14 = act.Conclusion.Substring(3315, 255);
                        Conclusion_15 = act.Conclusion.Substring(3570, 255);
                        // Example: a 4000-character text gives slots 1 to 15 full pieces and 175
                        // characters here.
                        Conclusion_16 = act.Conclusion.Substring(3825);

                    }
                    else if (act.Conclusion.Length > 3570)
                    {
                        // Lengths 3571 to 3825: 14 full pieces, then the tail in slot 15.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        Conclusion_14 = act.Conclusion.Substring(3315, 255);
                        // The tail begins at index 3570 = 14 × 255.
                        Conclusion_15 = act.Conclusion.Substring(3570);

                    }
                    else if (act.Conclusion.Length > 3315)
                    {
                        // Lengths 3316 to 3570: 13 full pieces, then the tail in slot 14.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        Conclusion_13 = act.Conclusion.Substring(3060, 255);
                        // Example: 3400 characters leave 85 here.
                        Conclusion_14 = act.Conclusion.Substring(3315);

                    }
                    else if (act.Conclusion.Length > 3060)
                    {
                        // Lengths 3061 to 3315: 12 full pieces, then the tail in slot 13.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        Conclusion_12 = act.Conclusion.Substring(2805, 255);
                        // The tail begins at index 3060 = 12 × 255.
                        Conclusion_13 = act.Conclusion.Substring(3060);

                    }
                    else if (act.Conclusion.Length > 2805)
                    {
                        // Lengths 2806 to 3060: 11 full pieces, then the tail in slot 12.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        Conclusion_11 = act.Conclusion.Substring(2550, 255);
                        // Example: exactly 3060 characters give a full 255 here, not an empty slot
                        // 13, because the test for 3060 is strict.
                        Conclusion_12 = act.Conclusion.Substring(2805);

                    }
                    else if (act.Conclusion.Length > 2550)
                    {
                        // Lengths 2551 to 2805: 10 full pieces, then the tail in slot 11.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        Conclusion_10 = act.Conclusion.Substring(2295, 255);
                        // Example: a 2600-character conclusion gives ten full pieces and 45
                        // characters here.
                        Conclusion_11 = act.Conclusion.Substring(2550);

                    }
                    else if (act.Conclusion.Length > 2295)
                    {
                        // Lengths 2296 to 2550: 9 full pieces, then the tail in slot 10.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        Conclusion_9 = act.Conclusion.Substring(2040, 255);
                        // The tail begins at index 2295 = 9 × 255.
                        Conclusion_10 = act.Conclusion.Substring(2295);

                    }
                    else if (act.Conclusion.Length > 2040)
                    {
                        // Lengths 2041 to 2295: 8 full pieces, then the tail in slot 9.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        Conclusion_8 = act.Conclusion.Substring(1785, 255);
                        // Example: 2100 characters leave 60 here.
                        Conclusion_9 = act.Conclusion.Substring(2040);

                    }
                    else if (act.Conclusion.Length > 1785)
                    {
                        // Lengths 1786 to 2040: 7 full pieces, then the tail in slot 8.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        Conclusion_7 = act.Conclusion.Substring(1530, 255);
                        // The tail begins at index 1785 = 7 × 255.
                        Conclusion_8 = act.Conclusion.Substring(1785);

                    }
                    else if (act.Conclusion.Length > 1530)
                    {
                        // Lengths 1531 to 1785: 6 full pieces, then the tail in slot 7.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        Conclusion_6 = act.Conclusion.Substring(1275, 255);
                        // Example: 1600 characters leave 70 here.
                        Conclusion_7 = act.Conclusion.Substring(1530);

                    }
                    else if (act.Conclusion.Length > 1275)
                    {
                        // Lengths 1276 to 1530: 5 full pieces, then the tail in slot 6.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        Conclusion_5 = act.Conclusion.Substring(1020, 255);
                        // The tail begins at index 1275 = 5 × 255.
                        Conclusion_6 = act.Conclusion.Substring(1275);

                    }
                    else if (act.Conclusion.Length > 1020)
                    {
                        // Lengths 1021 to 1275: 4 full pieces, then the tail in slot 5.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        Conclusion_4 = act.Conclusion.Substring(765, 255);
                        // Example: 1100 characters leave 80 here.
                        Conclusion_5 = act.Conclusion.Substring(1020);

                    }
                    else if (act.Conclusion.Length > 765)
                    {
                        // Lengths 766 to 1020: 3 full pieces, then the tail in slot 4.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        Conclusion_3 = act.Conclusion.Substring(510, 255);
                        // Example: a 1000-character conclusion fills slots 1 to 3 and leaves 235
                        // characters here.
                        Conclusion_4 = act.Conclusion.Substring(765);

                    }
                    else if (act.Conclusion.Length > 510)
                    {
                        // Lengths 511 to 765: two full pieces, then the tail in slot 3.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        Conclusion_2 = act.Conclusion.Substring(255, 255);
                        // Example: 600 characters give 255 in slot 1, 255 in slot 2 and 90 here,
                        // so [23], [24] and [25] get text and [26] onward are cleared.
                        Conclusion_3 = act.Conclusion.Substring(510);

                    }
                    else if (act.Conclusion.Length > 255)
                    {
                        // Lengths 256 to 510. A 510-character text splits into two full
                        // 255-character pieces.
                        Conclusion_1 = act.Conclusion.Substring(0, 255);
                        // Holds 1 to 255 characters, everything from index 255 to the end.
                        Conclusion_2 = act.Conclusion.Substring(255);
                    }
                    else
                    {
                        // Lengths 0 to 255 go whole into slot 1. An empty conclusion puts "" here
                        // and clears [23].
                        Conclusion_1 = act.Conclusion;

                    }
                }

                string[] mon = {"января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря"};

                // The path is built from Environment.CurrentDirectory, which is the process's
                // current working directory and not necessarily the folder of the executable. If
                // the working directory has changed or the template is absent, Documents.Add fails
                // and the catch quits Word.
                object template = Environment.CurrentDirectory + "\\Templates\\Акт_МЭЭ_сводный_2019.dot";
                // Creates a new, unsaved document based on the template, so the .dot file on disk
                // is not modified by the replacements. The three remaining optional arguments are
                // omitted.
                WordDoc = WordApp.Documents.Add(ref template, ref Nothing, ref Nothing, ref Nothing);
                // Word collections are 1-based, so this is the first section. Every search below
                // runs over this section's range only, so a marker placed in another section of
                // the template would stay untouched.
                Microsoft.Office.Interop.Word.Section sec = WordDoc.Sections[1];
                // sec.Range returns a new Range covering the whole section, and its Find is used
                // for one replacement only. A successful Execute narrows its range to the match it
                // found, so each later marker takes a fresh sec.Range.Find instead of reusing this
                // one.
                Microsoft.Office.Interop.Word.Find wt = sec.Range.Find;
                // Markers are the number in square brackets. None of the marker texts used here is
                // contained in another, because each one is closed by ']'. For example, [1] does
                // not occur inside [10] or [101].
                object FindText0 = "[0]";
                // Type.Missing marks each optional argument of Find.Execute as omitted. All
                // fifteen positional arguments must be passed by ref, which is why every slot gets
                // its own local. The replacement text goes in the tenth position.
                object Nothing0 = System.Type.Missing;
                object Nothing1 = System.Type.Missing;
                object Nothing2 = System.Type.Missing;
                object Nothing3 = System.Type.Missing;
                object Nothing4 = System.Type.Missing;
                object Nothing5 = System.Type.Missing;
                object Nothing6 = System.Type.Missing;
                object Nothing7 = System.Type.Missing;
                // The act number is written into [0] unchanged.
                object ReplaceWith0 = act.ActNumber;
                object Nothing8 = System.Type.Missing;
                object Nothing9 = System.Type.Missing;
                object Nothing10 = System.Type.Missing;
                object Nothing11 = System.Type.Missing;
                object Nothing12 = System.Type.Missing;
                // Searches for [0] and puts ReplaceWith0 in its place. Arguments 2 to 9 (match
                // case, whole word, wildcards, sounds-like, word forms, forward, wrap, format) and
                // 11 to 15 are omitted. Markers are replaced in the order of these calls, so a
                // value that itself contains a later marker's text, such as an owner name with
                // "[7]" in it, would be changed again by the later search.
                wt.Execute(ref FindText0, ref Nothing0, ref Nothing1, ref Nothing2, ref Nothing3, ref Nothing4, ref Nothing5, ref Nothing6, ref Nothing7, ref ReplaceWith0, ref Nothing8, ref Nothing9, ref Nothing10, ref Nothing11, ref Nothing12);

                // Repeats the [0] pattern: a fresh Find over the whole section, fourteen omitted
                // arguments and a single value in the tenth position.
                Microsoft.Office.Interop.Word.Find wt1 = sec.Range.Find;
                object FindText1 = "[1]";
                object Nothing13 = System.Type.Missing;
                object Nothing14 = System.Type.Missing;
                object Nothing15 = System.Type.Missing;
                object Nothing16 = System.Type.Missing;
                object Nothing17 = System.Type.Missing;
                object Nothing18 = System.Type.Missing;
                object Nothing19 = System.Type.Missing;
                object Nothing20 = System.Type.Missing;
                // In this custom format, «, » and г are not format specifiers and are copied as
                // they are. dd is the zero-padded day and MMMM is the full month name from the
                // current culture. A DateStarts on the 5th gives «05», a space, the month name, a
                // space, the four-digit year and then г with no space. Unlike [101] to [104],
                // there is no trailing period.
                object ReplaceWith1 =  act.DateStarts.ToString("«dd» MMMM yyyyг");
                object Nothing21 = System.Type.Missing;
                object Nothing22 = System.Type.Missing;
                object Nothing23 = System.Type.Missing;
                object Nothing24 = System.Type.Missing;
                object Nothing25 = System.Type.Missing;
                wt1.Execute(ref FindText1, ref Nothing13, ref Nothing14, ref Nothing15, ref Nothing16, ref Nothing17, ref Nothing18, ref Nothing19, ref Nothing20, ref ReplaceWith1, ref Nothing21, ref Nothing22, ref Nothing23, ref Nothing24, ref Nothing25);

                Microsoft.Office.Interop.Word.Find wt2 = sec.Range.Find;
                object FindText2 = "[2]";
                object Nothing26 = System.Type.Missing;
                object Nothing27 = System.Type.Missing;
                object Nothing28 = System.Type.Missing;
                object Nothing29 = System.Type.Missing;
                object Nothing30 = System.Type.Missing;
                object Nothing31 = System.Type.Missing;
                object Nothing32 = System.Type.Missing;
                object Nothing33 = System.Type.Missing;
                // An ExpTypeId of 0 selects the first word. Any other value, negative or larger,
                // selects the second.
                object ReplaceWith2 = (act.ExpTypeId == 0 ? "плановая" : "целевая");
                object Nothing34 = System.Type.Missing;
                object Nothing35 = System.Type.Missing;
                object Nothing36 = System.Type.Missing;
                object Nothing37 = System.Type.Missing;
                object Nothing38 = System.Type.Missing;
                wt2.Execute(ref FindText2, ref Nothing26, ref Nothing27, ref Nothing28, ref Nothing29, ref Nothing30, ref Nothing31, ref Nothing32, ref Nothing33, ref ReplaceWith2, ref Nothing34, ref Nothing35, ref Nothing36, ref Nothing37, ref Nothing38);

                Microsoft.Office.Interop.Word.Find wt3 = sec.Range.Find;
                object FindText3 = "[3]";
                object Nothing39 = System.Type.Missing;
                object Nothing40 = System.Type.Missing;
                object Nothing41 = System.Type.Missing;
                object Nothing42 = System.Type.Missing;
                object Nothing43 = System.Type.Missing;
                object Nothing44 = System.Type.Missing;
                object Nothing45 = System.Type.Missing;
                object Nothing46 = System.Type.Missing;
                // The first part of the purpose, at most 255 characters long.
                object ReplaceWith3 =PurposeExp_1;
                object Nothing47 = System.Type.Missing;
                object Nothing48 = System.Type.Missing;
                object Nothing49 = System.Type.Missing;
                object Nothing50 = System.Type.Missing;
                object Nothing51 = System.Type.Missing;
                wt3.Execute(ref FindText3, ref Nothing39, ref Nothing40, ref Nothing41, ref Nothing42, ref Nothing43, ref Nothing44, ref Nothing45, ref Nothing46, ref ReplaceWith3, ref Nothing47, ref Nothing48, ref Nothing49, ref Nothing50, ref Nothing51);

                Microsoft.Office.Interop.Word.Find wt4 = sec.Range.Find;
                object FindText4 = "[4]";
                object Nothing52 = System.Type.Missing;
                object Nothing53 = System.Type.Missing;
                object Nothing54 = System.Type.Missing;
                object Nothing55 = System.Type.Missing;
                object Nothing56 = System.Type.Missing;
                object Nothing57 = System.Type.Missing;
                object Nothing58 = System.Type.Missing;
                object Nothing59 = System.Type.Missing;
                // WriteAllButLastPiece receives the section, the marker text and the rest of the
                // purpose. It runs before the Execute call that follows, and whatever string it
                // returns is then put in place of [4]. An empty PurposeExp_2 is passed the same
                // way.
                object ReplaceWith4 = WriteAllButLastPiece(sec, "[4]", PurposeExp_2);
                object Nothing60 = System.Type.Missing;
                object Nothing61 = System.Type.Missing;
                object Nothing62 = System.Type.Missing;
                object Nothing63 = System.Type.Missing;
                object Nothing64 = System.Type.Missing;
                // Must run after the helper call, because the helper's result is the replacement
                // text here.
                wt4.Execute(ref FindText4, ref Nothing52, ref Nothing53, ref Nothing54, ref Nothing55, ref Nothing56, ref Nothing57, ref Nothing58, ref Nothing59, ref ReplaceWith4, ref Nothing60, ref Nothing61, ref Nothing62, ref Nothing63, ref Nothing64);




                Microsoft.Office.Interop.Word.Find wt5 = sec.Range.Find;
                object FindText5 = "[5]";
                object Nothing65 = System.Type.Missing;
                object Nothing66 = System.Type.Missing;
                object Nothing67 = System.Type.Missing;
                object Nothing68 = System.Type.Missing;
                object Nothing69 = System.Type.Missing;
                object Nothing70 = System.Type.Missing;
                object Nothing71 = System.Type.Missing;
                object Nothing72 = System.Type.Missing;
                // The expert's full name. The same value fills [105] further on.
                object ReplaceWith5 = act.Expert.FullName;
                object Nothing73 = System.Type.Missing;
                object Nothing74 = System.Type.Missing;
                object Nothing75 = System.Type.Missing;
                object Nothing76 = System.Type.Missing;
                object Nothing77 = System.Type.Missing;
                wt5.Execute(ref FindText5, ref Nothing65, ref Nothing66, ref Nothing67, ref Nothing68, ref Nothing69, ref Nothing70, ref Nothing71, ref Nothing72, ref ReplaceWith5, ref Nothing73, ref Nothing74, ref Nothing75, ref Nothing76, ref Nothing77);

                Microsoft.Office.Interop.Word.Find wt6 = sec.Range.Find;
                object FindText6 = "[6]";
                object Nothing78 = System.Type.Missing;
                object Nothing79 = System.Type.Missing;
                object Nothing80 = System.Type.Missing;
                object Nothing81 = System.Type.Missing;
                object Nothing82 = System.Type.Missing;
                object Nothing83 = System.Type.Missing;
                object Nothing84 = System.Type.Missing;
                object Nothing85 = System.Type.Missing;
                // The owner name goes into [6] as stored.
                object ReplaceWith6 = act.OwnerName;
                object Nothing86 = System.Type.Missing;
                object Nothing87 = System.Type.Missing;
                object Nothing88 = System.Type.Missing;
                object Nothing89 = System.Type.Missing;
                object Nothing90 = System.Type.Missing;
                wt6.Execute(ref FindText6, ref Nothing78, ref Nothing79, ref Nothing80, ref Nothing81, ref Nothing82, ref Nothing83, ref Nothing84, ref Nothing85, ref ReplaceWith6, ref Nothing86, ref Nothing87, ref Nothing88, ref Nothing89, ref Nothing90);


                Microsoft.Office.Interop.Word.Find wt7 = sec.Range.Find;
                object FindText7 = "[7]";
                object Nothing91 = System.Type.Missing;
                object Nothing92 = System.Type.Missing;
                object Nothing93 = System.Type.Missing;
                object Nothing94 = System.Type.Missing;
                object Nothing95 = System.Type.Missing;
                object Nothing96 = System.Type.Missing;
                object Nothing97 = System.Type.Missing;
                object Nothing98 = System.Type.Missing;
                // Name of act.MedOrg for [7]. MedOrg must be set, or this read throws inside the
                // try.
                object ReplaceWith7 = act.MedOrg.Name;
                object Nothing99 = System.Type.Missing;
                object Nothing100 = System.Type.Missing;
                object Nothing101 = System.Type.Missing;
                object Nothing102 = System.Type.Missing;
                object Nothing103 = System.Type.Missing;
                wt7.Execute(ref FindText7, ref Nothing91, ref Nothing92, ref Nothing93, ref Nothing94, ref Nothing95, ref Nothing96, ref Nothing97, ref Nothing98, ref ReplaceWith7, ref Nothing99, ref Nothing100, ref Nothing101, ref Nothing102, ref Nothing103);


                Microsoft.Office.Interop.Word.Find wt8 = sec.Range.Find;
                object FindText8 = "[8]";
                object Nothing104 = System.Type.Missing;
                object Nothing105 = System.Type.Missing;
                object Nothing106 = System.Type.Missing;
                object Nothing107 = System.Type.Missing;
                object Nothing108 = System.Type.Missing;
                object Nothing109 = System.Type.Missing;
                object Nothing110 = System.Type.Missing;
                object Nothing111 = System.Type.Missing;
                // act.MTypeString goes into [8] unchanged.
                object ReplaceWith8 = act.MTypeString;
                object Nothing112 = System.Type.Missing;
                object Nothing113 = System.Type.Missing;
                object Nothing114 = System.Type.Missing;
                object Nothing115 = System.Type.Missing;
                object Nothing116 = System.Type.Missing;
                wt8.Execute(ref FindText8, ref Nothing104, ref Nothing105, ref Nothing106, ref Nothing107, ref Nothing108, ref Nothing109, ref Nothing110, ref Nothing111, ref ReplaceWith8, ref Nothing112, ref Nothing113, ref Nothing114, ref Nothing115, ref Nothing116);




                Microsoft.Office.Interop.Word.Find wt9 = sec.Range.Find;
                object FindText9 = "[9]";
                object Nothing117 = System.Type.Missing;
                object Nothing118 = System.Type.Missing;
                object Nothing119 = System.Type.Missing;
                object Nothing120 = System.Type.Missing;
                object Nothing121 = System.Type.Missing;
                object Nothing122 = System.Type.Missing;
                object Nothing123 = System.Type.Missing;
                object Nothing124 = System.Type.Missing;
                // MedDocName of act.MedDoc goes into [9]. MedDoc must be set.
                object ReplaceWith9 = act.MedDoc.MedDocName;
                object Nothing125 = System.Type.Missing;
                object Nothing126 = System.Type.Missing;
                object Nothing127 = System.Type.Missing;
                object Nothing128 = System.Type.Missing;
                object Nothing129 = System.Type.Missing;
                wt9.Execute(ref FindText9, ref Nothing117, ref Nothing118, ref Nothing119, ref Nothing120, ref Nothing121, ref Nothing122, ref Nothing123, ref Nothing124, ref ReplaceWith9, ref Nothing125, ref Nothing126, ref Nothing127, ref Nothing128, ref Nothing129);




                Microsoft.Office.Interop.Word.Find wt10 = sec.Range.Find;
                object FindText10 = "[10]";
                object Nothing130 = System.Type.Missing;
                object Nothing131 = System.Type.Missing;
                object Nothing132 = System.Type.Missing;
                object Nothing133 = System.Type.Missing;
                object Nothing134 = System.Type.Missing;
                object Nothing135 = System.Type.Missing;
                object Nothing136 = System.Type.Missing;
                object Nothing137 = System.Type.Missing;
                // With no report number, [10] is replaced with empty text. Otherwise the number
                // gets a "№" prefix, so "12" becomes "№12".
                object ReplaceWith10 = (act.ReportNumber == null ? "" : "№" + act.ReportNumber);
                object Nothing138 = System.Type.Missing;
                object Nothing139 = System.Type.Missing;
                object Nothing140 = System.Type.Missing;
                object Nothing141 = System.Type.Missing;
                object Nothing142 = System.Type.Missing;
                wt10.Execute(ref FindText10, ref Nothing130, ref Nothing131, ref Nothing132, ref Nothing133, ref Nothing134, ref Nothing135, ref Nothing136, ref Nothing137, ref ReplaceWith10, ref Nothing138, ref Nothing139, ref Nothing140, ref Nothing141, ref Nothing142);


                Microsoft.Office.Interop.Word.Find wt11 = sec.Range.Find;
                object FindText11 = "[11]";
                object Nothing143 = System.Type.Missing;
                object Nothing144 = System.Type.Missing;
                object Nothing145 = System.Type.Missing;
                object Nothing146 = System.Type.Missing;
                object Nothing147 = System.Type.Missing;
                object Nothing148 = System.Type.Missing;
                object Nothing149 = System.Type.Missing;
                object Nothing150 = System.Type.Missing;
                // The test is on ReportNumber, not on the date, so [10] and [11] appear or vanish
                // together. Convert.ToString formats ActReportsDate in the current culture's
                // default way, not in the «dd» pattern the other dates use.
                object ReplaceWith11 = (act.ReportNumber == null ? "" : "От " + Convert.ToString(act.ActReportsDate));
                object Nothing151 = System.Type.Missing;
                object Nothing152 = System.Type.Missing;
                object Nothing153 = System.Type.Missing;
                object Nothing154 = System.Type.Missing;
                object Nothing155 = System.Type.Missing;
                wt11.Execute(ref FindText11, ref Nothing143, ref Nothing144, ref Nothing145, ref Nothing146, ref Nothing147, ref Nothing148, ref Nothing149, ref Nothing150, ref ReplaceWith11, ref Nothing151, ref Nothing152, ref Nothing153, ref Nothing154, ref Nothing155);


                Microsoft.Office.Interop.Word.Find wt12 = sec.Range.Find;
                object FindText12 = "[88]";
                object Nothing156 = System.Type.Missing;
                object Nothing157 = System.Type.Missing;
                object Nothing158 = System.Type.Missing;
                object Nothing159 = System.Type.Missing;
                object Nothing160 = System.Type.Missing;
                object Nothing161 = System.Type.Missing;
                object Nothing162 = System.Type.Missing;
                object Nothing163 = System.Type.Missing;
                // [88] gets a fixed label followed by the number of expertises in the act, so
                // twelve expertises end the text with ": 12". It is the same count as the number
                // of table rows filled below. The second semicolon is an empty statement.
                object ReplaceWith12 = "Проверено случаев: " + act.Expertises.Count; ;
                object Nothing164 = System.Type.Missing;
                object Nothing165 = System.Type.Missing;
                object Nothing166 = System.Type.Missing;
                object Nothing167 = System.Type.Missing;
                object Nothing168 = System.Type.Missing;
                wt12.Execute(ref FindText12, ref Nothing156, ref Nothing157, ref Nothing158, ref Nothing159, ref Nothing160, ref Nothing161, ref Nothing162, ref Nothing163, ref ReplaceWith12, ref Nothing164, ref Nothing165, ref Nothing166, ref Nothing167, ref Nothing168);



                Microsoft.Office.Interop.Word.Find wt17 = sec.Range.Find;
                object FindText17 = "[17]";
                object Nothing195 = System.Type.Missing;
                object Nothing196 = System.Type.Missing;
                object Nothing197 = System.Type.Missing;
                object Nothing198 = System.Type.Missing;
                object Nothing199 = System.Type.Missing;
                object Nothing200 = System.Type.Missing;
                object Nothing201 = System.Type.Missing;
                object Nothing202 = System.Type.Missing;
                // No code in this method assigns Conclusion_25, so this step always replaces [17]
                // with an empty string.
                object ReplaceWith17 = Conclusion_25;
                object Nothing203 = System.Type.Missing;
                object Nothing204 = System.Type.Missing;
                object Nothing205 = System.Type.Missing;
                object Nothing206 = System.Type.Missing;
                object Nothing207 = System.Type.Missing;
                wt17.Execute(ref FindText17, ref Nothing195, ref Nothing196, ref Nothing197, ref Nothing198, ref Nothing199, ref Nothing200, ref Nothing201, ref Nothing202, ref ReplaceWith17, ref Nothing203, ref Nothing204, ref Nothing205, ref Nothing206, ref Nothing207);


                Microsoft.Office.Interop.Word.Find wt18 = sec.Range.Find;
                object FindText18 = "[18]";
                object Nothing208 = System.Type.Missing;
                object Nothing209 = System.Type.Missing;
                object Nothing210 = System.Type.Missing;
                object Nothing211 = System.Type.Missing;
                object Nothing212 = System.Type.Missing;
                object Nothing213 = System.Type.Missing;
                object Nothing214 = System.Type.Missing;
                object Nothing215 = System.Type.Missing;
                // Conclusion_26 likewise keeps its initial "", so [18] is replaced with empty
                // text.
                object ReplaceWith18 = Conclusion_26;
                object Nothing216 = System.Type.Missing;
                object Nothing217 = System.Type.Missing;
                object Nothing218 = System.Type.Missing;
                object Nothing219 = System.Type.Missing;
                object Nothing220 = System.Type.Missing;
                wt18.Execute(ref FindText18, ref Nothing208, ref Nothing209, ref Nothing210, ref Nothing211, ref Nothing212, ref Nothing213, ref Nothing214, ref Nothing215, ref ReplaceWith18, ref Nothing216, ref Nothing217, ref Nothing218, ref Nothing219, ref Nothing220);

                Microsoft.Office.Interop.Word.Find wt37 = sec.Range.Find;
                object FindText37 = "[101]";
                object Nothing419 = System.Type.Missing;
                object Nothing420 = System.Type.Missing;
                object Nothing421 = System.Type.Missing;
                object Nothing422 = System.Type.Missing;
                object Nothing423 = System.Type.Missing;
                object Nothing424 = System.Type.Missing;
                object Nothing425 = System.Type.Missing;
                object Nothing426 = System.Type.Missing;
                // DateStartExp in the same pattern as [1], with a period added after г.
                object ReplaceWith37 = act.DateStartExp.ToString("«dd» MMMM yyyyг.");
                object Nothing427 = System.Type.Missing;
                object Nothing428 = System.Type.Missing;
                object Nothing429 = System.Type.Missing;
                object Nothing430 = System.Type.Missing;
                object Nothing431 = System.Type.Missing;
                wt37.Execute(ref FindText37, ref Nothing419, ref Nothing420, ref Nothing421, ref Nothing422, ref Nothing423, ref Nothing424, ref Nothing425, ref Nothing426, ref ReplaceWith37, ref Nothing427, ref Nothing428, ref Nothing429, ref Nothing430, ref Nothing431);


                Microsoft.Office.Interop.Word.Find wt38 = sec.Range.Find;
                object FindText38 = "[102]";
                object Nothing432 = System.Type.Missing;
                object Nothing433 = System.Type.Missing;
                object Nothing434 = System.Type.Missing;
                object Nothing435 = System.Type.Missing;
                object Nothing436 = System.Type.Missing;
                object Nothing437 = System.Type.Missing;
                object Nothing438 = System.Type.Missing;
                object Nothing439 = System.Type.Missing;
                // DateEndExp, formatted the same way as [101].
                object ReplaceWith38 = act.DateEndExp.ToString("«dd» MMMM yyyyг.");
                object Nothing440 = System.Type.Missing;
                object Nothing441 = System.Type.Missing;
                object Nothing442 = System.Type.Missing;
                object Nothing443 = System.Type.Missing;
                object Nothing444 = System.Type.Missing;
                wt38.Execute(ref FindText38, ref Nothing432, ref Nothing433, ref Nothing434, ref Nothing435, ref Nothing436, ref Nothing437, ref Nothing438, ref Nothing439, ref ReplaceWith38, ref Nothing440, ref Nothing441, ref Nothing442, ref Nothing443, ref Nothing444);


                Microsoft.Office.Interop.Word.Find wt39 = sec.Range.Find;
                object FindText39 = "[103]";
                object Nothing445 = System.Type.Missing;
                object Nothing446 = System.Type.Missing;
                object Nothing447 = System.Type.Missing;
                object Nothing448 = System.Type.Missing;
                object Nothing449 = System.Type.Missing;
                object Nothing450 = System.Type.Missing;
                object Nothing451 = System.Type.Missing;
                object Nothing452 = System.Type.Missing;
                // Builds the last day of the month YearEnd/MonthEnd. DaysInMonth picks 28, 29, 30
                // or 31, so YearEnd 2020 with MonthEnd 2 gives 29 February 2020, and MonthEnd 4
                // gives the 30th. A month outside 1 to 12 makes DaysInMonth throw
                // ArgumentOutOfRangeException, which ends in the catch.
                object ReplaceWith39 = (new DateTime((int)act.YearEnd, (int)act.MonthEnd, DateTime.DaysInMonth((int)act.YearEnd, (int)act.MonthEnd))).ToString("«dd» MMMM yyyyг.");
                object Nothing453 = System.Type.Missing;
                object Nothing454 = System.Type.Missing;
                object Nothing455 = System.Type.Missing;
                object Nothing456 = System.Type.Missing;
                object Nothing457 = System.Type.Missing;
                wt39.Execute(ref FindText39, ref Nothing445, ref Nothing446, ref Nothing447, ref Nothing448, ref Nothing449, ref Nothing450, ref Nothing451, ref Nothing452, ref ReplaceWith39, ref Nothing453, ref Nothing454, ref Nothing455, ref Nothing456, ref Nothing457);


                Microsoft.Office.Interop.Word.Find wt40 = sec.Range.Find;
                object FindText40 = "[104]";
                object Nothing458 = System.Type.Missing;
                object Nothing459 = System.Type.Missing;
                object Nothing460 = System.Type.Missing;
                object Nothing461 = System.Type.Missing;
                object Nothing462 = System.Type.Missing;
                object Nothing463 = System.Type.Missing;
                object Nothing464 = System.Type.Missing;
                object Nothing465 = System.Type.Missing;
                // Builds the period as "с" followed by the first day of Year/Month and "по"
                // followed by the last day of YearEnd/MonthEnd, both in the [101] pattern.
                // Example: Year 2019, Month 1, YearEnd 2019, MonthEnd 3 yields «01» with the
                // January name, then «31» with the March name, both in 2019.
                object ReplaceWith40 = "с " + (new DateTime((int)act.Year, (int)act.Month, 1)).ToString("«dd» MMMM yyyyг.") + " по " + (new DateTime((int)act.YearEnd, (int)act.MonthEnd, DateTime.DaysInMonth((int)act.YearEnd, (int)act.MonthEnd))).ToString("«dd» MMMM yyyyг.");
                object Nothing466 = System.Type.Missing;
                object Nothing467 = System.Type.Missing;
                object Nothing468 = System.Type.Missing;
                object Nothing469 = System.Type.Missing;
                object Nothing470 = System.Type.Missing;
                wt40.Execute(ref FindText40, ref Nothing458, ref Nothing459, ref Nothing460, ref Nothing461, ref Nothing462, ref Nothing463, ref Nothing464, ref Nothing465, ref ReplaceWith40, ref Nothing466, ref Nothing467, ref Nothing468, ref Nothing469, ref Nothing470);

                Microsoft.Office.Interop.Word.Find wt43 = sec.Range.Find;
                object FindText43 = "[106]";
                object Nothing494 = System.Type.Missing;
                object Nothing495 = System.Type.Missing;
                object Nothing496 = System.Type.Missing;
                object Nothing497 = System.Type.Missing;
                object Nothing498 = System.Type.Missing;
                object Nothing499 = System.Type.Missing;
                object Nothing500 = System.Type.Missing;
                object Nothing501 = System.Type.Missing;
                // The director's full name. [106] is replaced before [105]; the order of these two
                // does not matter, because neither marker text contains the other.
                object ReplaceWith43 = act.Director.FullName;
                object Nothing502 = System.Type.Missing;
                object Nothing503 = System.Type.Missing;
                object Nothing504 = System.Type.Missing;
                object Nothing505 = System.Type.Missing;
                object Nothing506 = System.Type.Missing;
                wt43.Execute(ref FindText43, ref Nothing494, ref Nothing495, ref Nothing496, ref Nothing497, ref Nothing498, ref Nothing499, ref Nothing500, ref Nothing501, ref ReplaceWith43, ref Nothing502, ref Nothing503, ref Nothing504, ref Nothing505, ref Nothing506);


                Microsoft.Office.Interop.Word.Find wt42 = sec.Range.Find;
                object FindText42 = "[105]";
                object Nothing482 = System.Type.Missing;
                object Nothing483 = System.Type.Missing;
                object Nothing484 = System.Type.Missing;
                object Nothing485 = System.Type.Missing;
                object Nothing486 = System.Type.Missing;
                object Nothing487 = System.Type.Missing;
                object Nothing488 = System.Type.Missing;
                object Nothing489 = System.Type.Missing;
                // The same expert name that already went into [5].
                object ReplaceWith42 = act.Expert.FullName;
                object Nothing490 = System.Type.Missing;
                object Nothing491 = System.Type.Missing;
                object Nothing492 = System.Type.Missing;
                object Nothing493 = System.Type.Missing;
                object Nothing507 = System.Type.Missing;
                wt42.Execute(ref FindText42, ref Nothing482, ref Nothing483, ref Nothing484, ref Nothing485, ref Nothing486, ref Nothing487, ref Nothing488, ref Nothing489, ref ReplaceWith42, ref Nothing490, ref Nothing491, ref Nothing492, ref Nothing493, ref Nothing507);


                // The first table in the whole document (Tables is 1-based). The template table
                // needs at least four rows, because the first expertise is written straight into
                // row 4 without adding a row first.
                Microsoft.Office.Interop.Word.Table tb = WordDoc.Tables[1];
                // The current row index. Rows 1 to 3 are left as the template has them, and the
                // ordinal shown is table − 3.
                int table = 4;

                // Goes through the expertises in the collection's own order. With no expertises
                // nothing is written and row 4 keeps its template content, while [88] still
                // reports 0.
                foreach (Expertise exp in act.Expertises)
                {

                    // The ordinal column: row 4 gets "1." and row 10 gets "7.". Setting Range.Text
                    // replaces the whole content of the cell.
                    tb.Cell(table, 1).Range.Text = (table - 3) + ".";
                    // Columns 2 to 6 copy Event fields as they are, so exp.Event must not be null.
                    tb.Cell(table, 2).Range.Text = exp.Event.PolicyNumber;
                    tb.Cell(table, 3).Range.Text = exp.Event.DocNumber;
                    tb.Cell(table, 4).Range.Text = exp.Event.datestart;
                    tb.Cell(table, 5).Range.Text = exp.Event.dateend;
                    tb.Cell(table, 6).Range.Text = exp.Event.Diag;
                    // The custom numeric format "00.00" gives at least two integer digits and
                    // exactly two decimals. So 5.5 becomes "05.50", 123.456 becomes "123.46" and 0
                    // becomes "00.00". The decimal separator follows the current culture.
                    tb.Cell(table, 7).Range.Text = exp.Event.fp_tp.ToString("00.00");
                    // Eight columns are written in every row, so these table rows need at least
                    // eight cells.
                    tb.Cell(table, 8).Range.Text = exp.ViolationComment;

                    // A row is added after every expertise except the last, so the table ends with
                    // one filled row per expertise and no empty trailing row. Rows.Add with no
                    // argument appends at the end of the table. Last() is evaluated again on each
                    // pass, and != compares by reference unless Expertise overloads the operator.
                    if (exp != act.Expertises.Last())
                        tb.Rows.Add();

                    // Moves to the row just appended, or past the end after the last expertise,
                    // where it is no longer used.
                    table++;

                }

                // The conclusion pieces are written only after the table is filled. Slots 1 to 8
                // go to markers [23] to [30], that is slot k to [k + 22]. This pairing with the
                // template must be kept if a slot or a marker changes.
                Microsoft.Office.Interop.Word.Find wt13 = sec.Range.Find;
                object FindText13 = "[23]";
                object Nothing221a = System.Type.Missing;
                object Nothing222a = System.Type.Missing;
                object Nothing223a = System.Type.Missing;
                object Nothing224a = System.Type.Missing;
                object Nothing225a = System.Type.Missing;
                object Nothing226a = System.Type.Missing;
                object Nothing227a = System.Type.Missing;
                object Nothing228a = System.Type.Missing;
                // Slot 1 holds the first 255 characters of the conclusion, or all of it if the
                // text is shorter.
                object ReplaceWith13 = Conclusion_1;
                object Nothing229a = System.Type.Missing;
                object Nothing230a = System.Type.Missing;
                object Nothing231a = System.Type.Missing;
                object Nothing232a = System.Type.Missing;
                object Nothing233a = System.Type.Missing;
                wt13.Execute(ref FindText13, ref Nothing221a, ref Nothing222a, ref Nothing223a, ref Nothing224a, ref Nothing225a, ref Nothing226a, ref Nothing227a, ref Nothing228a, ref ReplaceWith13, ref Nothing229a, ref Nothing230a, ref Nothing231a, ref Nothing232a, ref Nothing233a);


                Microsoft.Office.Interop.Word.Find wt13a = sec.Range.Find;
                object FindText13a = "[24]";
                object Nothing234a = System.Type.Missing;
                object Nothing235a = System.Type.Missing;
                object Nothing236a = System.Type.Missing;
                object Nothing237a = System.Type.Missing;
                object Nothing238a = System.Type.Missing;
                object Nothing239a = System.Type.Missing;
                object Nothing240a = System.Type.Missing;
                object Nothing241a = System.Type.Missing;
                // Slot 2 holds characters 255 to 509 when the text is long enough, otherwise its
                // tail or "".
                object ReplaceWith13a = Conclusion_2;
                object Nothing242a = System.Type.Missing;
                object Nothing243a = System.Type.Missing;
                object Nothing244a = System.Type.Missing;
                object Nothing245a = System.Type.Missing;
                object Nothing246a = System.Type.Missing;
                wt13a.Execute(ref FindText13a, ref Nothing234a, ref Nothing235a, ref Nothing236a, ref Nothing237a, ref Nothing238a, ref Nothing239a, ref Nothing240a, ref Nothing241a, ref ReplaceWith13a, ref Nothing242a, ref Nothing243a, ref Nothing244a, ref Nothing245a, ref Nothing246a);
                Microsoft.Office.Interop.Word.Find wt13b = sec.Range.Find;
                object FindText13b = "[25]";
                object Nothing247a = System.Type.Missing;
                object Nothing248a = System.Type.Missing;
                object Nothing249a = System.Type.Missing;
                object Nothing250a = System.Type.Missing;
                object Nothing251a = System.Type.Missing;
                object Nothing252a = System.Type.Missing;
                object Nothing253a = System.Type.Missing;
                object Nothing254a = System.Type.Missing;
                // Slot 3 covers characters 510 to 764.
                object ReplaceWith13b = Conclusion_3;
                object Nothing255a = System.Type.Missing;
                object Nothing256a = System.Type.Missing;
                object Nothing257a = System.Type.Missing;
                object Nothing258a = System.Type.Missing;
                object Nothing259a = System.Type.Missing;
                wt13b.Execute(ref FindText13b, ref Nothing247a, ref Nothing248a, ref Nothing249a, ref Nothing250a, ref Nothing251a, ref Nothing252a, ref Nothing253a, ref Nothing254a, ref ReplaceWith13b, ref Nothing255a, ref Nothing256a, ref Nothing257a, ref Nothing258a, ref Nothing259a);
                Microsoft.Office.Interop.Word.Find wt13c = sec.Range.Find;
                object FindText13c = "[26]";
                object Nothing260a = System.Type.Missing;
                object Nothing261a = System.Type.Missing;
                object Nothing262a = System.Type.Missing;
                object Nothing263a = System.Type.Missing;
                object Nothing264a = System.Type.Missing;
                object Nothing265a = System.Type.Missing;
                object Nothing266a = System.Type.Missing;
                object Nothing267a = System.Type.Missing;
                object ReplaceWith13c = Conclusion_4;
                object Nothing268a = System.Type.Missing;
                object Nothing269a = System.Type.Missing;
                object Nothing270a = System.Type.Missing;
                object Nothing271a = System.Type.Missing;
                object Nothing272a = System.Type.Missing;
                wt13c.Execute(ref FindText13c, ref Nothing260a, ref Nothing261a, ref Nothing262a, ref Nothing263a, ref Nothing264a, ref Nothing265a, ref Nothing266a, ref Nothing267a, ref ReplaceWith13c, ref Nothing268a, ref Nothing269a, ref Nothing270a, ref Nothing271a, ref Nothing272a);
                Microsoft.Office.Interop.Word.Find wt13d = sec.Range.Find;
                object FindText13d = "[27]";
                object Nothing273a = System.Type.Missing;
                object Nothing274a = System.Type.Missing;
                object Nothing275a = System.Type.Missing;
                object Nothing276a = System.Type.Missing;
                object Nothing277a = System.Type.Missing;
                object Nothing278a = System.Type.Missing;
                object Nothing279a = System.Type.Missing;
                object Nothing280a = System.Type.Missing;
                object ReplaceWith13d = Conclusion_5;
                object Nothing281a = System.Type.Missing;
                object Nothing282a = System.Type.Missing;
                object Nothing283a = System.Type.Missing;
                object Nothing284a = System.Type.Missing;
                object Nothing285a = System.Type.Missing;
                wt13d.Execute(ref FindText13d, ref Nothing273a, ref Nothing274a, ref Nothing275a, ref Nothing276a, ref Nothing277a, ref Nothing278a, ref Nothing279a, ref Nothing280a, ref ReplaceWith13d, ref Nothing281a, ref Nothing282a, ref Nothing283a, ref Nothing284a, ref Nothing285a);
                Microsoft.Office.Interop.Word.Find wt13e = sec.Range.Find;
                object FindText13e = "[28]";
                object Nothing286a = System.Type.Missing;
                object Nothing287a = System.Type.Missing;
                object Nothing288a = System.Type.Missing;
                object Nothing289a = System.Type.Missing;
                object Nothing290a = System.Type.Missing;
                object Nothing291a = System.Type.Missing;
                object Nothing292a = System.Type.Missing;
                object Nothing293a = System.Type.Missing;
                // Slot 6 covers characters 1275 to 1529.
                object ReplaceWith13e = Conclusion_6;
                object Nothing294a = System.Type.Missing;
                object Nothing295a = System.Type.Missing;
                object Nothing296a = System.Type.Missing;
                object Nothing297a = System.Type.Missing;
                object Nothing298a = System.Type.Missing;
                wt13e.Execute(ref FindText13e, ref Nothing286a, ref Nothing287a, ref Nothing288a, ref Nothing289a, ref Nothing290a, ref Nothing291a, ref Nothing292a, ref Nothing293a, ref ReplaceWith13e, ref Nothing294a, ref Nothing295a, ref Nothing296a, ref Nothing297a, ref Nothing298a);
                Microsoft.Office.Interop.Word.Find wt13f = sec.Range.Find;
                object FindText13f = "[29]";
                object Nothing299a = System.Type.Missing;
                object Nothing300a = System.Type.Missing;
                object Nothing301a = System.Type.Missing;
                object Nothing302a = System.Type.Missing;
                object Nothing303a = System.Type.Missing;
                object Nothing304a = System.Type.Missing;
                object Nothing305a = System.Type.Missing;
                object Nothing306a = System.Type.Missing;
                object ReplaceWith13f = Conclusion_7;
                object Nothing307a = System.Type.Missing;
                object Nothing308a = System.Type.Missing;
                object Nothing309a = System.Type.Missing;
                object Nothing310a = System.Type.Missing;
                object Nothing311a = System.Type.Missing;
                wt13f.Execute(ref FindText13f, ref Nothing299a, ref Nothing300a, ref Nothing301a, ref Nothing302a, ref Nothing303a, ref Nothing304a, ref Nothing305a, ref Nothing306a, ref ReplaceWith13f, ref Nothing307a, ref Nothing308a, ref Nothing309a, ref Nothing310a, ref Nothing311a);
                Microsoft.Office.Interop.Word.Find wt20 = sec.Range.Find;
                object FindText20 = "[30]";
                object Nothing312a = System.Type.Missing;
                object Nothing313a = System.Type.Missing;
                object Nothing314a = System.Type.Missing;
                object Nothing315a = System.Type.Missing;
                object Nothing316a = System.Type.Missing;
                object Nothing317a = System.Type.Missing;
                object Nothing318a = System.Type.Missing;
                object Nothing319a = System.Type.Missing;
                // Slot 8 covers characters 1785 to 2039. After [30] the marker numbers jump to
                // [38].
                object ReplaceWith20 = Conclusion_8;
                object Nothing320a = System.Type.Missing;
                object Nothing321a = System.Type.Missing;
                object Nothing322a = System.Type.Missing;
                object Nothing323a = System.Type.Missing;
                object Nothing324a = System.Type.Missing;
                wt20.Execute(ref FindText20, ref Nothing312a, ref Nothing313a, ref Nothing314a, ref Nothing315a, ref Nothing316a, ref Nothing317a, ref Nothing318a, ref Nothing319a, ref ReplaceWith20, ref Nothing320a, ref Nothing321a, ref Nothing322a, ref Nothing323a, ref Nothing324a);
                // Slot 9 starts at character 2040. From here on slot k goes to marker [k + 29], up
                // to slot 23 at [52].
                Microsoft.Office.Interop.Word.Find wt31 = sec.Range.Find;
                object FindText31 = "[38]";
                object Nothing338a = System.Type.Missing;
                object Nothing339a = System.Type.Missing;
                object Nothing340a = System.Type.Missing;
                object Nothing341a = System.Type.Missing;
                object Nothing342a = System.Type.Missing;
                object Nothing343a = System.Type.Missing;
                object Nothing344a = System.Type.Missing;
                object Nothing345a = System.Type.Missing;
                object ReplaceWith31 = Conclusion_9;
                object Nothing346a = System.Type.Missing;
                object Nothing347a = System.Type.Missing;
                object Nothing348a = System.Type.Missing;
                object Nothing349a = System.Type.Missing;
                object Nothing350a = System.Type.Missing;
                wt31.Execute(ref FindText31, ref Nothing338a, ref Nothing339a, ref Nothing340a, ref Nothing341a, ref Nothing342a, ref Nothing343a, ref Nothing344a, ref Nothing345a, ref ReplaceWith31, ref Nothing346a, ref Nothing347a, ref Nothing348a, ref Nothing349a, ref Nothing350a);
                Microsoft.Office.Interop.Word.Find wt32 = sec.Range.Find;
                object FindText32 = "[39]";
                object Nothing351a = System.Type.Missing;
                object Nothing352a = System.Type.Missing;
                object Nothing353a = System.Type.Missing;
                object Nothing354a = System.Type.Missing;
                object Nothing355a = System.Type.Missing;
                object Nothing356a = System.Type.Missing;
                object Nothing357a = System.Type.Missing;
                object Nothing358a = System.Type.Missing;
                object ReplaceWith32 = Conclusion_10;
                object Nothing359a = System.Type.Missing;
                object Nothing360a = System.Type.Missing;
                object Nothing361a = System.Type.Missing;
                object Nothing362a = System.Type.Missing;
                object Nothing363a = System.Type.Missing;
                wt32.Execute(ref FindText32, ref Nothing351a, ref Nothing352a, ref Nothing353a, ref Nothing354a, ref Nothing355a, ref Nothing356a, ref Nothing357a, ref Nothing358a, ref ReplaceWith32, ref Nothing359a, ref Nothing360a, ref Nothing361a, ref Nothing362a, ref Nothing363a);
                Microsoft.Office.Interop.Word.Find wt33 = sec.Range.Find;
                object FindText33 = "[40]";
                object Nothing364a = System.Type.Missing;
                object Nothing365a = System.Type.Missing;
                object Nothing366a = System.Type.Missing;
                object Nothing367a = System.Type.Missing;
                object Nothing368a = System.Type.Missing;
                object Nothing369a = System.Type.Missing;
                object Nothing370a = System.Type.Missing;
                object Nothing371a = System.Type.Missing;
                object ReplaceWith33 = Conclusion_11;
                object Nothing372a = System.Type.Missing;
                object Nothing373a = System.Type.Missing;
                object Nothing374a = System.Type.Missing;
                object Nothing375a = System.Type.Missing;
                object Nothing376a = System.Type.Missing;
                wt33.Execute(ref FindText33, ref Nothing364a, ref Nothing365a, ref Nothing366a, ref Nothing367a, ref Nothing368a, ref Nothing369a, ref Nothing370a, ref Nothing371a, ref ReplaceWith33, ref Nothing372a, ref Nothing373a, ref Nothing374a, ref Nothing375a, ref Nothing376a);
                Microsoft.Office.Interop.Word.Find wt34 = sec.Range.Find;
                object FindText34 = "[41]";
                object Nothing377a = System.Type.Missing;
                object Nothing378a = System.Type.Missing;
                object Nothing379a = System.Type.Missing;
                object Nothing380a = System.Type.Missing;
                object Nothing381a = System.Type.Missing;
                object Nothing382a = System.Type.Missing;
                object Nothing383a = System.Type.Missing;
                object Nothing384a = System.Type.Missing;
                object ReplaceWith34 = Conclusion_12;
                object Nothing385a = System.Type.Missing;
                object Nothing386a = System.Type.Missing;
                object Nothing387a = System.Type.Missing;
                object Nothing388a = System.Type.Missing;
                object Nothing389a = System.Type.Missing;
                wt34.Execute(ref FindText34, ref Nothing377a, ref Nothing378a, ref Nothing379a, ref Nothing380a, ref Nothing381a, ref Nothing382a, ref Nothing383a, ref Nothing384a, ref ReplaceWith34, ref Nothing385a, ref Nothing386a, ref Nothing387a, ref Nothing388a, ref Nothing389a);
                Microsoft.Office.Interop.Word.Find wt35 = sec.Range.Find;
                object FindText35 = "[42]";
                object Nothing390a = System.Type.Missing;
                object Nothing391a = System.Type.Missing;
                object Nothing392a = System.Type.Missing;
                object Nothing393a = System.Type.Missing;
                object Nothing394a = System.Type.Missing;
                object Nothing395a = System.Type.Missing;
                object Nothing396a = System.Type.Missing;
                object Nothing397a = System.Type.Missing;
                object ReplaceWith35 = Conclusion_13;
                object Nothing398a = System.Type.Missing;
                object Nothing399a = System.Type.Missing;
                object Nothing400a = System.Type.Missing;
                object Nothing401a = System.Type.Missing;
                object Nothing402a = System.Type.Missing;
                wt35.Execute(ref FindText35, ref Nothing390a, ref Nothing391a, ref Nothing392a, ref Nothing393a, ref Nothing394a, ref Nothing395a, ref Nothing396a, ref Nothing397a, ref ReplaceWith35, ref Nothing398a, ref Nothing399a, ref Nothing400a, ref Nothing401a, ref Nothing402a);
                Microsoft.Office.Interop.Word.Find wt36 = sec.Range.Find;
                object FindText36 = "[43]";
                object Nothing403a = System.Type.Missing;
                object Nothing404a = System.Type.Missing;
                object Nothing405a = System.Type.Missing;
                object Nothing406a = System.Type.Missing;
                object Nothing407a = System.Type.Missing;
                object Nothing408a = System.Type.Missing;
                object Nothing409a = System.Type.Missing;
                object Nothing410a = System.Type.Missing;
                object ReplaceWith36 = Conclusion_14;
                object Nothing411a = System.Type.Missing;
                object Nothing412a = System.Type.Missing;
                object Nothing413a = System.Type.Missing;
                object Nothing414a = System.Type.Missing;
                object Nothing415a = System.Type.Missing;
                wt36.Execute(ref FindText36, ref Nothing403a, ref Nothing404a, ref Nothing405a, ref Nothing406a, ref Nothing407a, ref Nothing408a, ref Nothing409a, ref Nothing410a, ref ReplaceWith36, ref Nothing411a, ref Nothing412a, ref Nothing413a, ref Nothing414a, ref Nothing415a);
                Microsoft.Office.Interop.Word.Find wt37a = sec.Range.Find;
                object FindText37a = "[44]";
                object Nothing416a = System.Type.Missing;
                object Nothing417a = System.Type.Missing;
                object Nothing418a = System.Type.Missing;
                object Nothing460b = System.Type.Missing;
                object Nothing461b = System.Type.Missing;
                object Nothing462b = System.Type.Missing;
                object Nothing463b = System.Type.Missing;
                object Nothing464b = System.Type.Missing;
                // Slot 15 covers characters 3570 to 3824.
                object ReplaceWith37a = Conclusion_15;
                object Nothing465b = System.Type.Missing;
                object Nothing466b = System.Type.Missing;
                object Nothing467b = System.Type.Missing;
                object Nothing468b = System.Type.Missing;
                object Nothing469b = System.Type.Missing;
                wt37a.Execute(ref FindText37a, ref Nothing416a, ref Nothing417a, ref Nothing418a, ref Nothing460b, ref Nothing461b, ref Nothing462b, ref Nothing463b, ref Nothing464b, ref ReplaceWith37a, ref Nothing465b, ref Nothing466b, ref Nothing467b, ref Nothing468b, ref Nothing469b);
                Microsoft.Office.Interop.Word.Find wt38a = sec.Range.Find;
                object FindText38a = "[45]";
                object Nothing429a = System.Type.Missing;
                object Nothing430a = System.Type.Missing;
                object Nothing431a = System.Type.Missing;
                object Nothing432a = System.Type.Missing;
                object Nothing433a = System.Type.Missing;
                object Nothing434a = System.Type.Missing;
                object Nothing435a = System.Type.Missing;
                object Nothing436a = System.Type.Missing;
                object ReplaceWith38a = Conclusion_16;
                object Nothing437a = System.Type.Missing;
                object Nothing438a = System.Type.Missing;
                object Nothing439a = System.Type.Missing;
                object Nothing440a = System.Type.Missing;
                object Nothing441a = System.Type.Missing;
                wt38a.Execute(ref FindText38a, ref Nothing429a, ref Nothing430a, ref Nothing431a, ref Nothing432a, ref Nothing433a, ref Nothing434a, ref Nothing435a, ref Nothing436a, ref ReplaceWith38a, ref Nothing437a, ref Nothing438a, ref Nothing439a, ref Nothing440a, ref Nothing441a);
                Microsoft.Office.Interop.Word.Find wt39a = sec.Range.Find;
                object FindText39a = "[46]";
                object Nothing442a = System.Type.Missing;
                object Nothing443a = System.Type.Missing;
                object Nothing444a = System.Type.Missing;
                object Nothing445a = System.Type.Missing;
                object Nothing446a = System.Type.Missing;
                object Nothing447a = System.Type.Missing;
                object Nothing448a = System.Type.Missing;
                object Nothing449a = System.Type.Missing;
                object ReplaceWith39a = Conclusion_17;
                object Nothing450a = System.Type.Missing;
                object Nothing451a = System.Type.Missing;
                object Nothing452a = System.Type.Missing;
                object Nothing453a = System.Type.Missing;
                object Nothing454a = System.Type.Missing;
                wt39a.Execute(ref FindText39a, ref Nothing442a, ref Nothing443a, ref Nothing444a, ref Nothing445a, ref Nothing446a, ref Nothing447a, ref Nothing448a, ref Nothing449a, ref ReplaceWith39a, ref Nothing450a, ref Nothing451a, ref Nothing452a, ref Nothing453a, ref Nothing454a);
                Microsoft.Office.Interop.Word.Find wt40a = sec.Range.Find;
                object FindText40a = "[47]";
                object Nothing455a = System.Type.Missing;
                object Nothing456a = System.Type.Missing;
                object Nothing457a = System.Type.Missing;
                object Nothing458a = System.Type.Missing;
                object Nothing459a = System.Type.Missing;
                object Nothing460a = System.Type.Missing;
                object Nothing461a = System.Type.Missing;
                object Nothing462a = System.Type.Missing;
                object ReplaceWith40a = Conclusion_18;
                object Nothing463a = System.Type.Missing;
                object Nothing464a = System.Type.Missing;
                object Nothing465a = System.Type.Missing;
                object Nothing466a = System.Type.Missing;
                object Nothing467a = System.Type.Missing;
                wt40a.Execute(ref FindText40a, ref Nothing455a, ref Nothing456a, ref Nothing457a, ref Nothing458a, ref Nothing459a, ref Nothing460a, ref Nothing461a, ref Nothing462a, ref ReplaceWith40a, ref Nothing463a, ref Nothing464a, ref Nothing465a, ref Nothing466a, ref Nothing467a);
                Microsoft.Office.Interop.Word.Find wt41 = sec.Range.Find;
                object FindText41 = "[48]";
                object Nothing486b = System.Type.Missing;
                object Nothing487b = System.Type.Missing;
                object Nothing488b = System.Type.Missing;
                object Nothing489b = System.Type.Missing;
                object Nothing490b = System.Type.Missing;
                object Nothing491b = System.Type.Missing;
                object Nothing492b = System.Type.Missing;
                object Nothing493b = System.Type.Missing;
                object ReplaceWith41 = Conclusion_19;
                object Nothing494b = System.Type.Missing;
                object Nothing495b = System.Type.Missing;
                object Nothing496b = System.Type.Missing;
                object Nothing497b = System.Type.Missing;
                object Nothing498b = System.Type.Missing;
                wt41.Execute(ref FindText41, ref Nothing486b, ref Nothing487b, ref Nothing488b, ref Nothing489b, ref Nothing490b, ref Nothing491b, ref Nothing492b, ref Nothing493b, ref ReplaceWith41, ref Nothing494b, ref Nothing495b, ref Nothing496b, ref Nothing497b, ref Nothing498b);
                Microsoft.Office.Interop.Word.Find wt41a = sec.Range.Find;
                object FindText41a = "[49]";
                object Nothing499b = System.Type.Missing;
                object Nothing500b = System.Type.Missing;
                object Nothing501b = System.Type.Missing;
                object Nothing502b = System.Type.Missing;
                object Nothing503b = System.Type.Missing;
                object Nothing504b = System.Type.Missing;
                object Nothing505b = System.Type.Missing;
                object Nothing506b = System.Type.Missing;
                // Slot 20 covers characters 4845 to 5099.
                object ReplaceWith41a = Conclusion_20;
                object Nothing507b = System.Type.Missing;
                object Nothing508b = System.Type.Missing;
                object Nothing509b = System.Type.Missing;
                object Nothing510b = System.Type.Missing;
                object Nothing511b = System.Type.Missing;
                wt41a.Execute(ref FindText41a, ref Nothing499b, ref Nothing500b, ref Nothing501b, ref Nothing502b, ref Nothing503b, ref Nothing504b, ref Nothing505b, ref Nothing506b, ref ReplaceWith41a, ref Nothing507b, ref Nothing508b, ref Nothing509b, ref Nothing510b, ref Nothing511b);
                Microsoft.Office.Interop.Word.Find wt41b = sec.Range.Find;
                object FindText41b = "[50]";
                object Nothing512b = System.Type.Missing;
                object Nothing513b = System.Type.Missing;
                object Nothing514b = System.Type.Missing;
                object Nothing515b = System.Type.Missing;
                object Nothing516b = System.Type.Missing;
                object Nothing517b = System.Type.Missing;
                object Nothing518b = System.Type.Missing;
                object Nothing519b = System.Type.Missing;
                object ReplaceWith41b = Conclusion_21;
                object Nothing520b = System.Type.Missing;
                object Nothing521b = System.Type.Missing;
                object Nothing522b = System.Type.Missing;
                object Nothing523b = System.Type.Missing;
                object Nothing524b = System.Type.Missing;
                wt41b.Execute(ref FindText41b, ref Nothing512b, ref Nothing513b, ref Nothing514b, ref Nothing515b, ref Nothing516b, ref Nothing517b, ref Nothing518b, ref Nothing519b, ref ReplaceWith41b, ref Nothing520b, ref Nothing521b, ref Nothing522b, ref Nothing523b, ref Nothing524b);
                Microsoft.Office.Interop.Word.Find wt44 = sec.Range.Find;
                object FindText44 = "[51]";
                object Nothing530b = System.Type.Missing;
                object Nothing531b = System.Type.Missing;
                object Nothing532b = System.Type.Missing;
                object Nothing533b = System.Type.Missing;
                object Nothing534b = System.Type.Missing;
                object Nothing535b = System.Type.Missing;
                object Nothing536b = System.Type.Missing;
                object Nothing537b = System.Type.Missing;
                object ReplaceWith44 = Conclusion_22;
                object Nothing538b = System.Type.Missing;
                object Nothing539b = System.Type.Missing;
                object Nothing540b = System.Type.Missing;
                object Nothing541b = System.Type.Missing;
                object Nothing542b = System.Type.Missing;
                wt44.Execute(ref FindText44, ref Nothing530b, ref Nothing531b, ref Nothing532b, ref Nothing533b, ref Nothing534b, ref Nothing535b, ref Nothing536b, ref Nothing537b, ref ReplaceWith44, ref Nothing538b, ref Nothing539b, ref Nothing540b, ref Nothing541b, ref Nothing542b);
                Microsoft.Office.Interop.Word.Find wt45 = sec.Range.Find;
                object FindText45 = "[52]";
                object Nothing543b = System.Type.Missing;
                object Nothing544b = System.Type.Missing;
                object Nothing545b = System.Type.Missing;
                object Nothing546b = System.Type.Missing;
                object Nothing547b = System.Type.Missing;
                object Nothing548b = System.Type.Missing;
                object Nothing549b = System.Type.Missing;
                object Nothing550b = System.Type.Missing;
                // Slot 23, characters 5610 to 5864, is the last piece of fixed size. For lengths
                // 5611 to 5865 it is also the tail.
                object ReplaceWith45 = Conclusion_23;
                object Nothing551b = System.Type.Missing;
                object Nothing552b = System.Type.Missing;
                object Nothing553b = System.Type.Missing;
                object Nothing554b = System.Type.Missing;
                object Nothing555b = System.Type.Missing;
                wt45.Execute(ref FindText45, ref Nothing543b, ref Nothing544b, ref Nothing545b, ref Nothing546b, ref Nothing547b, ref Nothing548b, ref Nothing549b, ref Nothing550b, ref ReplaceWith45, ref Nothing551b, ref Nothing552b, ref Nothing553b, ref Nothing554b, ref Nothing555b);
                Microsoft.Office.Interop.Word.Find wt46 = sec.Range.Find;
                object FindText46 = "[53]";
                object Nothing556b = System.Type.Missing;
                object Nothing557b = System.Type.Missing;
                object Nothing558b = System.Type.Missing;
                object Nothing559b = System.Type.Missing;
                object Nothing560b = System.Type.Missing;
                object Nothing561b = System.Type.Missing;
                object Nothing562b = System.Type.Missing;
                object Nothing563b = System.Type.Missing;
                // Slot 24 holds text only for conclusions longer than 5865 characters, and then it
                // may be of any length. As with [4], the helper receives the section, the marker
                // and the text and runs before Execute, and its return value is what replaces
                // [53]. When slot 24 is "", the helper still runs with an empty text.
                object ReplaceWith46 = WriteAllButLastPiece(sec, "[53]", Conclusion_24);
                object Nothing564b = System.Type.Missing;
                object Nothing565b = System.Type.Missing;
                object Nothing566b = System.Type.Missing;
                object Nothing567b = System.Type.Missing;
                object Nothing568b = System.Type.Missing;
                // The last replacement. After it the try block ends and control reaches the
                // statement that shows Word.
                wt46.Execute(ref FindText46, ref Nothing556b, ref Nothing557b, ref Nothing558b, ref Nothing559b, ref Nothing560b, ref Nothing561b, ref Nothing562b, ref Nothing563b, ref ReplaceWith46, ref Nothing564b, ref Nothing565b, ref Nothing566b, ref Nothing567b, ref Nothing568b);
            }
            catch (Exception ex)
            {
                // Closes the document only if one was created, without saving it. The other two
                // Close arguments are omitted.
                if (WordDoc != null)
                    WordDoc.Close(ref LockComments, ref Nothing, ref Nothing);
                // Asks the Word instance started at the top to quit. Its only document has already
                // been closed unsaved, so there are no changes left to save.
                WordApp.Quit(ref Nothing, ref Nothing, ref Nothing);
                // Both references are cleared before the exception leaves the method. No later
                // statement runs on this path.
                WordDoc = null;
                WordApp = null;
                // Passes the caught exception object on to the caller once Word has been shut
                // down.
                throw ex;
            }
            // Runs only when every step has succeeded. Word becomes visible showing the filled,
            // unsaved document. The method neither saves nor closes it, so the user decides what
            // happens to it, and this Word instance keeps running after the method returns.
            WordApp.Visible = true;
        }
    }
}
