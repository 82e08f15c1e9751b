/*
 * Fills a Word document made from the "Приложение3.dot" template with data from an act record and
 * an optional expertise record, then shows the result in a visible Word window. First the method
 * cuts long texts into pieces of at most 255 characters: the main and extra diagnoses, the purpose
 * and the conclusion. It then opens a new document from the template and replaces bracketed
 * markers such as "[0]" or "[23]" in the first section, one by one, through Word's Find.Execute.
 * Markers fed from the expertise are replaced only when an expertise is given. The tail of each
 * long text goes through WriteAllButLastPiece, and the string it returns replaces that text's
 * marker. If any step inside the try fails, the document is closed without saving, Word is quit
 * and the exception goes on to the caller.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для ActEditing.xaml
    /// </summary>
    public partial class ActEditing : Window
    {
        /// <summary>
        /// формирует заголовок акта при наличии информации о страховом случае - прил.3
        /// </summary>
        /// <param name="act">запись акта</param>
        /// <param name="exp">запись министерского экспертного заключения</param>
        public void мээ_страхового_случая(Act act, Expertise exp)
        {
            // The penalty calculator is chosen by the act's year and month. It is fetched before
            // Word is started, so if this call throws, no Word process exists yet and there is
            // nothing to clean up. Its only use below is the amount written into "[16]".
            IPenaltyCalculator penaltyCalculator = PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month);
            // Starts a new Word instance through COM automation. An automation instance stays
            // hidden until the last line of the method sets Visible, so the user sees the document
            // only after every marker has been filled. It is created outside the try, and the
            // catch block quits it when a later step fails.
            Microsoft.Office.Interop.Word.Application w = new Microsoft.Office.Interop.Word.Application();
            // Stays null until Documents.Add succeeds. The catch block checks it, so a failure
            // before the document exists, such as a missing template, only quits Word and does not
            // try to close a document.
            _Document doc = null;
            // Missing.Value stands for an omitted optional COM argument. The interop signatures
            // take ref object, so this one shared variable is passed for every argument that
            // should keep Word's default.
            object missing = System.Reflection.Missing.Value;
            // Passed as the SaveChanges argument of Document.Close in the catch block. With false,
            // Word closes the half-filled document without saving it and without asking the user.
            object readOnly = false;

            try
            {
                // The 24 conclusion pieces start as empty strings, so each one holds a string when
                // the markers are filled, even when the conclusion is null or short. Unused pieces
                // then replace their markers with empty text, so no bracketed marker is left in
                // the act.
                string conclusion1 = "";
                string conclusion2 = "";
                string conclusion3 = "";
                string conclusion4 = "";
                string conclusion5 = "";
                string conclusion6 = "";
                string conclusion7 = "";
                string conclusion8 = "";
                string conclusion9 = "";
                string conclusion10 = "";
                string conclusion11 = "";
                string conclusion12 = "";
                string conclusion13 = "";
                string conclusion14 = "";
                string conclusion15 = "";
                string conclusion16 = "";
                string conclusion17 = "";
                string conclusion18 = "";
                string conclusion19 = "";
                string conclusion20 = "";
                string conclusion21 = "";
                string conclusion22 = "";
                string conclusion23 = "";
                string conclusion24 = "";
                // The main and extra diagnoses are each held in two parts. The first part goes
                // straight into its marker ("[34]" or "[21]"). The second part holds any remainder
                // and is handed to WriteAllButLastPiece for "[35]" or "[36]". All four stay empty
                // when there is no expertise or no diagnosis text.
                string mainDiag1 = "";
                string mainDiag2 = "";
                string extraDiag1 = "";
                string extraDiag2 = "";
                // This check covers both a missing expertise and a missing main diagnosis. In
                // either case both parts keep their empty initial value.
                if (exp != null && exp.OsnDiag != null)
                {
                    // The cut point here is 253, two less than the 255 used for the other texts.
                    // The "[34]" replacement later puts ", " before mainDiag1, and 253 + 2 keeps
                    // that replacement at 255 characters. For a 300-character diagnosis, mainDiag1
                    // takes characters 0 to 252 and mainDiag2 takes the remaining 47.
                    if (exp.OsnDiag.Length > 253)
                    {
                        mainDiag1 = exp.OsnDiag.Substring(0, 253);
                        mainDiag2 = exp.OsnDiag.Substring(253);
                    }
                    else
                    {
                        mainDiag1 = exp.OsnDiag;
                    }
                } 

                // Same guard for the extra diagnosis. Without an expertise, extraDiag1 and
                // extraDiag2 stay empty, and they are only used inside the expertise block further
                // down anyway.
                if (exp != null && exp.DopDiag != null)
                {
                    // At exactly 255 characters the whole text stays in extraDiag1 and extraDiag2
                    // stays empty. At 256 characters, extraDiag1 gets the first 255 and extraDiag2
                    // gets the single last character.
                    if (exp.DopDiag.Length > 255)
                    {
                        extraDiag1 = exp.DopDiag.Substring(0, 255);
                        extraDiag2 = exp.DopDiag.Substring(255);
                    }
                    else
                    {
                        extraDiag1 = exp.DopDiag;
                    }
                }

                // The purpose follows the same scheme with a 255 cut: purpose1 replaces "[17]" and
                // purpose2 goes to WriteAllButLastPiece for "[37]". It does not depend on the
                // expertise, so these markers are filled for every act.
                string purpose1 = "";
                string purpose2 = "";
                if (act.PurposeExp != null)
                {
                    // For a 400-character purpose, purpose1 holds characters 0 to 254 and purpose2
                    // holds the last 145. A null purpose skips the whole block, and both markers
                    // become empty text.
                    if (act.PurposeExp.Length > 255)
                    {
                        purpose1 = act.PurposeExp.Substring(0, 255);
                        purpose2 = act.PurposeExp.Substring(255);
                    }
                    else
                    {
                        purpose1 = act.PurposeExp;
                    }
                }

                // The conclusion is cut into up to 23 fixed pieces of 255 characters plus a tail.
                // The branch is chosen by the largest multiple of 255 that the length exceeds,
                // from 23 × 255 = 5865 down to 255. In each branch, every piece before the last
                // takes exactly 255 characters. The last piece takes the rest with
                // Substring(start), so it holds 1 to 255 characters, except conclusion24, which
                // has no upper bound. A null conclusion skips all branches and leaves every piece
                // empty.
                if (act.Conclusion != null)
                {
                    // A length above 5865 fills all 24 pieces. conclusion24 gets everything from
                    // offset 5865 onward, however long, and is the only conclusion piece passed
                    // through WriteAllButLastPiece (for "[53]"). For a 6000-character conclusion,
                    // conclusion24 holds 135 characters.
                    if (act.Conclusion.Length > 5865)
                    {
                        // Each piece is 255 characters, the longest replacement string that Word's
                        // Find.Execute accepts, so each piece fits its own marker. Piece n starts
                        // at (n − 1) × 255: conclusion2 at 255, conclusion9 at 8 × 255 = 2040,
                        // conclusion23 at 22 × 255 = 5610.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315, 255);
                        conclusion15 = act.Conclusion.Substring(3570, 255);
                        conclusion16 = act.Conclusion.Substring(3825, 255);
                        conclusion17 = act.Conclusion.Substring(4080, 255);
                        conclusion18 = act.Conclusion.Substring(4335, 255);
                        conclusion19 = act.Conclusion.Substring(4590, 255);
                        conclusion20 = act.Conclusion.Substring(4845, 255);
                        conclusion21 = act.Conclusion.Substring(5100, 255);
                        conclusion22 = act.Conclusion.Substring(5355, 255);
                        conclusion23 = act.Conclusion.Substring(5610, 255);
                        // The open-ended Substring here is the only conclusion piece that can
                        // exceed 255 characters. That is why it goes through WriteAllButLastPiece
                        // and not straight into Find.Execute.
                        conclusion24 = act.Conclusion.Substring(5865);
                    }
                    else if (act.Conclusion.Length > 5610)
                    {
                        // A length of 5611 to 5865 gives 22 full pieces, and conclusion23 takes
                        // the rest; conclusion24 stays empty. At exactly 5865 characters the
                        // length is not above 5865, so this branch runs and conclusion23 holds a
                        // full 255.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315, 255);
                        conclusion15 = act.Conclusion.Substring(3570, 255);
                        conclusion16 = act.Conclusion.Substring(3825, 255);
                        conclusion17 = act.Conclusion.Substring(4080, 255);
                        conclusion18 = act.Conclusion.Substring(4335, 255);
                        conclusion19 = act.Conclusion.Substring(4590, 255);
                        conclusion20 = act.Conclusion.Substring(4845, 255);
                        conclusion21 = act.Conclusion.Substring(5100, 255);
                        conclusion22 = act.Conclusion.Substring(5355, 255);
                        // Substring(5610) returns 1 to 255 characters here, because the length
                        // lies between 5611 and 5865.
                        conclusion23 = act.Conclusion.Substring(5610);
                    }
                    else if (act.Conclusion.Length > 5355)
                    {
                        // A length of 5356 to 5610 gives 21 full pieces, and conclusion22 takes 1
                        // to 255 characters. conclusion23 and conclusion24 keep their empty value,
                        // so "[52]" becomes empty text and "[53]" gets WriteAllButLastPiece's
                        // result for an empty string.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315, 255);
                        conclusion15 = act.Conclusion.Substring(3570, 255);
                        conclusion16 = act.Conclusion.Substring(3825, 255);
                        conclusion17 = act.Conclusion.Substring(4080, 255);
                        conclusion18 = act.Conclusion.Substring(4335, 255);
                        conclusion19 = act.Conclusion.Substring(4590, 255);
                        conclusion20 = act.Conclusion.Substring(4845, 255);
                        conclusion21 = act.Conclusion.Substring(5100, 255);
                        conclusion22 = act.Conclusion.Substring(5355);
                    }
                    else if (act.Conclusion.Length > 5100)
                    {
                        // A length of 5101 to 5355 gives 20 full pieces, and conclusion21 holds
                        // the rest. For 5200 characters, conclusion21 gets 100.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315, 255);
                        conclusion15 = act.Conclusion.Substring(3570, 255);
                        conclusion16 = act.Conclusion.Substring(3825, 255);
                        conclusion17 = act.Conclusion.Substring(4080, 255);
                        conclusion18 = act.Conclusion.Substring(4335, 255);
                        conclusion19 = act.Conclusion.Substring(4590, 255);
                        conclusion20 = act.Conclusion.Substring(4845, 255);
                        conclusion21 = act.Conclusion.Substring(5100);
                    }
                    else if (act.Conclusion.Length > 4845)
                    {
                        // A length of 4846 to 5100 gives 19 full pieces, and conclusion20 takes
                        // the remainder. Pieces 21 to 24 stay empty.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315, 255);
                        conclusion15 = act.Conclusion.Substring(3570, 255);
                        conclusion16 = act.Conclusion.Substring(3825, 255);
                        conclusion17 = act.Conclusion.Substring(4080, 255);
                        conclusion18 = act.Conclusion.Substring(4335, 255);
                        conclusion19 = act.Conclusion.Substring(4590, 255);
                        conclusion20 = act.Conclusion.Substring(4845);
                    }
                    else if (act.Conclusion.Length > 4590)
                    {
                        // A length of 4591 to 4845 gives 18 full pieces, and conclusion19 holds
                        // the rest; at 4700 characters that is 110.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315, 255);
                        conclusion15 = act.Conclusion.Substring(3570, 255);
                        conclusion16 = act.Conclusion.Substring(3825, 255);
                        conclusion17 = act.Conclusion.Substring(4080, 255);
                        conclusion18 = act.Conclusion.Substring(4335, 255);
                        conclusion19 = act.Conclusion.Substring(4590);
                    }
                    else if (act.Conclusion.Length > 4335)
                    {
                        // A length of 4336 to 4590 gives 17 full pieces, and conclusion18 gets the
                        // remainder starting at offset 17 × 255 = 4335.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315, 255);
                        conclusion15 = act.Conclusion.Substring(3570, 255);
                        conclusion16 = act.Conclusion.Substring(3825, 255);
                        conclusion17 = act.Conclusion.Substring(4080, 255);
                        conclusion18 = act.Conclusion.Substring(4335);
                    }
                    else if (act.Conclusion.Length > 4080)
                    {
                        // A length of 4081 to 4335 gives 16 full pieces, and conclusion17 takes
                        // the rest from offset 4080.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315, 255);
                        conclusion15 = act.Conclusion.Substring(3570, 255);
                        conclusion16 = act.Conclusion.Substring(3825, 255);
                        conclusion17 = act.Conclusion.Substring(4080);
                    }
                    else if (act.Conclusion.Length > 3825)
                    {
                        // A length of 3826 to 4080 gives 15 full pieces, and conclusion16 takes
                        // the rest from offset 3825. At exactly 4080, conclusion16 holds a full
                        // 255.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315, 255);
                        conclusion15 = act.Conclusion.Substring(3570, 255);
                        conclusion16 = act.Conclusion.Substring(3825);
                    }
                    else if (act.Conclusion.Length > 3570)
                    {
                        // A length of 3571 to 3825 gives 14 full pieces, and conclusion15 holds
                        // the rest from offset 3570.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315, 255);
                        conclusion15 = act.Conclusion.Substring(3570);
                    }
                    else if (act.Conclusion.Length > 3315)
                    {
                        // A length of 3316 to 3570 gives 13 full pieces, and conclusion14 takes
                        // the remainder from offset 3315.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060, 255);
                        conclusion14 = act.Conclusion.Substring(3315);
                    }
                    else if (act.Conclusion.Length > 3060)
                    {
                        // A length of 3061 to 3315 gives 12 full pieces, and conclusion13 takes
                        // the rest; for 3100 characters it holds 40.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805, 255);
                        conclusion13 = act.Conclusion.Substring(3060);
                    }
                    else if (act.Conclusion.Length > 2805)
                    {
                        // A length of 2806 to 3060 gives 11 full pieces, and conclusion12 holds
                        // the rest from offset 2805.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550, 255);
                        conclusion12 = act.Conclusion.Substring(2805);
                    }
                    else if (act.Conclusion.Length > 2550)
                    {
                        // A length of 2551 to 2805 gives 10 full pieces, and conclusion11 takes
                        // the rest from offset 2550.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295, 255);
                        conclusion11 = act.Conclusion.Substring(2550);
                    }
                    else if (act.Conclusion.Length > 2295)
                    {
                        // A length of 2296 to 2550 gives 9 full pieces, and conclusion10 holds the
                        // remainder. Pieces from conclusion9 onward fill "[38]" and the markers
                        // after it.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040, 255);
                        conclusion10 = act.Conclusion.Substring(2295);
                    }
                    else if (act.Conclusion.Length > 2040)
                    {
                        // A length of 2041 to 2295 gives 8 full pieces, and conclusion9 takes the
                        // rest from offset 2040. This is the first branch that reaches the "[38]"
                        // marker.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785, 255);
                        conclusion9 = act.Conclusion.Substring(2040);
                    }
                    else if (act.Conclusion.Length > 1785)
                    {
                        // A length of 1786 to 2040 gives 7 full pieces, and conclusion8 holds the
                        // rest. Only the markers "[23]" to "[30]" then get text.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530, 255);
                        conclusion8 = act.Conclusion.Substring(1785);
                    }
                    else if (act.Conclusion.Length > 1530)
                    {
                        // A length of 1531 to 1785 gives 6 full pieces, and conclusion7 takes the
                        // remainder from offset 1530.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275, 255);
                        conclusion7 = act.Conclusion.Substring(1530);
                    }
                    else if (act.Conclusion.Length > 1275)
                    {
                        // A length of 1276 to 1530 gives 5 full pieces, and conclusion6 holds the
                        // rest from offset 1275.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020, 255);
                        conclusion6 = act.Conclusion.Substring(1275);
                    }
                    else if (act.Conclusion.Length > 1020)
                    {
                        // A length of 1021 to 1275 gives 4 full pieces, and conclusion5 takes the
                        // rest from offset 1020.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765, 255);
                        conclusion5 = act.Conclusion.Substring(1020);
                    }
                    else if (act.Conclusion.Length > 765)
                    {
                        // A length of 766 to 1020 gives 3 full pieces, and conclusion4 holds the
                        // rest from offset 765.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510, 255);
                        conclusion4 = act.Conclusion.Substring(765);
                    }
                    else if (act.Conclusion.Length > 510)
                    {
                        // A length of 511 to 765 gives 2 full pieces and conclusion3. For 600
                        // characters, conclusion1 is characters 0 to 254, conclusion2 is 255 to
                        // 509, and conclusion3 is the last 90.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255, 255);
                        conclusion3 = act.Conclusion.Substring(510);
                    }
                    else if (act.Conclusion.Length > 255)
                    {
                        // A length of 256 to 510 splits into conclusion1 with 255 characters and
                        // conclusion2 with the rest. At exactly 510, conclusion2 is a full 255 and
                        // conclusion3 stays empty.
                        conclusion1 = act.Conclusion.Substring(0, 255);
                        conclusion2 = act.Conclusion.Substring(255);
                    }
                    else
                    {
                        // A length of 0 to 255, the empty string included, needs no cut, and the
                        // whole text goes into conclusion1.
                        conclusion1 = act.Conclusion;
                    }
                }
           
                // The template path is built from the process's current working directory, not
                // from the executable's folder. If that directory has no Templates subfolder with
                // this file, Documents.Add throws and the catch block quits Word.
                object template = Environment.CurrentDirectory + "\\Templates\\Приложение3.dot";
                // Creates a new, unsaved document based on the template; the .dot file itself is
                // not changed. The NewTemplate, DocumentType and Visible arguments keep Word's
                // defaults.
                doc = w.Documents.Add(ref template, ref missing, ref missing, ref missing);


                // Each replacement takes a fresh Find from doc.Sections[1].Range, so each search
                // covers the whole main text of the first section again. Markers in other
                // sections, headers or footers are not searched. Execute gets only FindText and
                // ReplaceWith; every other option is passed as Missing.
                Microsoft.Office.Interop.Word.Find findObject = doc.Sections[1].Range.Find;
                object findText0 = "[0]";
                object replaceWith0 = act.ActNumber;
                findObject.Execute(ref findText0, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith0, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject1 = doc.Sections[1].Range.Find;
                object findText1 = "[1]";
                // "[1]" gets the act date as the day in «» quotes, the full month name of the
                // current culture, and the year followed by "г". Unlike the other date markers,
                // this format has no trailing dot.
                object replaceWith1 = act.DateStarts.ToString("«dd» MMMM yyyyг");
                findObject1.Execute(ref findText1, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith1, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject2 = doc.Sections[1].Range.Find;
                object findText2 = "[2]";
                // The owner name is passed as it is, with no length split.
                object replaceWith2 = act.OwnerName;
                findObject2.Execute(ref findText2, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith2, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject3 = doc.Sections[1].Range.Find;
                object findText3 = "[3]";
                // act.Expert is dereferenced directly. A null expert throws here, and the catch
                // block then closes the document and Word.
                object replaceWith3 = act.Expert.FullName;
                findObject3.Execute(ref findText3, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith3, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject4 = doc.Sections[1].Range.Find;
                object findText4 = "[4]";
                // An ExpTypeId of 0 writes "плановая". Every other value, including ones outside
                // the expected set, writes "целевая".
                object replaceWith4 = act.ExpTypeId == 0 ? "плановая" : "целевая";
                findObject4.Execute(ref findText4, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith4, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject5 = doc.Sections[1].Range.Find;
                object findText5 = "[5]";
                // Name and address are joined with ", ". String concatenation treats a null part
                // as empty, so a missing address still leaves the trailing ", ".
                object replaceWith5 = act.MedOrg.Name+", "+act.MedOrg.Address;
                findObject5.Execute(ref findText5, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith5, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject6 = doc.Sections[1].Range.Find;
                object findText6 = "[6]";
                // MTypeString is written as it is into "[6]".
                object replaceWith6 = act.MTypeString;
                findObject6.Execute(ref findText6, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith6, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject7 = doc.Sections[1].Range.Find;
                object findText7 = "[7]";
                // The period runs from day 1 of act.Year/act.Month to the last day of
                // act.YearEnd/act.MonthEnd, which DaysInMonth gives. For month 2 of a leap year
                // the end day is 29, and for month 4 it is 30. A month of 0 or 13 makes the
                // DateTime constructor throw ArgumentOutOfRangeException, which the catch block
                // handles.
                object replaceWith7 = "с " + (new DateTime((int)act.Year, (int)act.Month, 1)).ToString("«dd» MMMM yyyyг.") + " по " + (new DateTime((int)act.YearEnd, (int)act.MonthEnd, DateTime.DaysInMonth((int)act.YearEnd, (int)act.MonthEnd))).ToString("«dd» MMMM yyyyг.");
                findObject7.Execute(ref findText7, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith7, ref missing, ref missing, ref missing, ref missing, ref missing);

                // The insured-case and expertise markers ("[9]" to "[16]", "[21]", "[34]" to
                // "[36]") are replaced only when exp is given; otherwise no replacement runs for
                // them. Inside this block exp.Event and exp.Sanction are dereferenced without
                // checks.
                if (exp != null)
                { 
                    Microsoft.Office.Interop.Word.Find findObject8 = doc.Sections[1].Range.Find;
                    object findText9 = "[9]";
                    // The policy number of the case goes in unchanged.
                    object replaceWith9 = exp.Event.PolicyNumber;
                    findObject8.Execute(ref findText9, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith9, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject9 = doc.Sections[1].Range.Find;
                    object findText10 = "[10]";
                    // The document number gets a "№ " prefix. A null DocNumber still produces the
                    // bare "№ ".
                    object replaceWith10 = "№ " + exp.Event.DocNumber;
                    findObject9.Execute(ref findText10, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith10, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject10 = doc.Sections[1].Range.Find;
                    object findText11 = "[11]";
                    // The case's own diagnosis goes into "[11]". The expertise's main diagnosis
                    // follows in "[34]" and "[35]".
                    object replaceWith11 = exp.Event.Diag;
                    findObject10.Execute(ref findText11, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith11, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject11 = doc.Sections[1].Range.Find;
                    object findText34 = "[34]";
                    // ", " is added in front only when mainDiag1 has at least two characters; an
                    // empty or one-character value goes in unchanged. Combined with the 253 cut
                    // above, the replacement never exceeds 255 characters.
                    object replaceWith34 = mainDiag1.Length > 1 ? ", " + mainDiag1 : mainDiag1;
                    findObject11.Execute(ref findText34, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith34, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject12 = doc.Sections[1].Range.Find;
                    object findText35 = "[35]";
                    // WriteAllButLastPiece is called while "[35]" is still in the section, with
                    // the section, the marker and the remainder of the main diagnosis. The string
                    // it returns then replaces "[35]" in the Execute call below. With no remainder
                    // it receives the empty string.
                    object replaceWith35 = WriteAllButLastPiece(doc.Sections[1], "[35]", mainDiag2);
                    findObject12.Execute(ref findText35, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith35, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject13 = doc.Sections[1].Range.Find;
                    object findText12 = "[12]";
                    // The case's start and end dates use the "«dd» MMMM yyyyг." format, so the
                    // month name comes from the current culture.
                    object replaceWith12 = "с " + exp.Event.StartDate.ToString("«dd» MMMM yyyyг.") + " по " + exp.Event.EndDate.ToString("«dd» MMMM yyyyг.");
                    findObject13.Execute(ref findText12, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith12, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject14 = doc.Sections[1].Range.Find;
                    object findText13 = "[13]";
                    // exp.Event.fp_tp is written into "[13]" as it is.
                    object replaceWith13 = exp.Event.fp_tp;
                    findObject14.Execute(ref findText13, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith13, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject15 = doc.Sections[1].Range.Find;
                    object findText14 = "[14]";
                    // exp.Sanction is dereferenced without a check, so an expertise without a
                    // sanction throws and ends in the catch block.
                    object replaceWith14 = exp.Sanction.Code;
                    findObject15.Execute(ref findText14, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith14, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject16 = doc.Sections[1].Range.Find;
                    object findText15 = "[15]";
                    // exp.nfp_tp goes into "[15]" unchanged.
                    object replaceWith15 = exp.nfp_tp;
                    findObject16.Execute(ref findText15, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith15, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject17 = doc.Sections[1].Range.Find;
                    object findText16 = "[16]";
                    // The amount is the calculator's penalty for this act multiplied by exp.fine
                    // as a percentage, in decimal arithmetic. A penalty of 2000 with fine 30 gives
                    // 2000 × 30 / 100 = 600, written "600.00". A penalty of 10 with fine 5 gives
                    // 0.5, written "00.50", because the format pads the integer part to two
                    // digits. The decimal separator comes from the current culture.
                    object replaceWith16 = (penaltyCalculator.CalculatePenalty(act) * exp.fine / (decimal)100).ToString("00.00");
                    findObject17.Execute(ref findText16, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith16, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject18 = doc.Sections[1].Range.Find;
                    object findText21 = "[21]";
                    // extraDiag1 holds at most 255 characters, so it fits "[21]" directly.
                    object replaceWith21 = extraDiag1;
                    findObject18.Execute(ref findText21, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith21, ref missing, ref missing, ref missing, ref missing, ref missing);


                    Microsoft.Office.Interop.Word.Find findObject19 = doc.Sections[1].Range.Find;
                    object findText36 = "[36]";
                    // Same pattern as "[35]": the extra-diagnosis remainder goes to
                    // WriteAllButLastPiece while "[36]" is still present, and its result replaces
                    // the marker.
                    object replaceWith36 = WriteAllButLastPiece(doc.Sections[1], "[36]", extraDiag2);
                    findObject19.Execute(ref findText36, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith36, ref missing, ref missing, ref missing, ref missing, ref missing);
                }

                // From here on, markers are filled for every act, whether or not an expertise is
                // given.
                Microsoft.Office.Interop.Word.Find findObject20 = doc.Sections[1].Range.Find;
                object findText17 = "[17]";
                // purpose1 is empty when the act has no purpose, which turns "[17]" into empty
                // text.
                object replaceWith17 = purpose1;
                findObject20.Execute(ref findText17, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith17, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject21 = doc.Sections[1].Range.Find;
                object findText37 = "[37]";
                // The purpose remainder beyond 255 characters goes to WriteAllButLastPiece, and
                // the returned string replaces "[37]".
                object replaceWith37 = WriteAllButLastPiece(doc.Sections[1], "[37]", purpose2);
                findObject21.Execute(ref findText37, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith37, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject22 = doc.Sections[1].Range.Find;
                object findText18 = "[18]";
                // The start and end dates of the expertise share the dotted date format with "[7]"
                // and "[12]".
                object replaceWith18 = act.DateStartExp.ToString("«dd» MMMM yyyyг.");
                findObject22.Execute(ref findText18, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith18, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject23 = doc.Sections[1].Range.Find;
                object findText19 = "[19]";
                object replaceWith19 = act.DateEndExp.ToString("«dd» MMMM yyyyг.");
                findObject23.Execute(ref findText19, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith19, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject24 = doc.Sections[1].Range.Find;
                object findText20 = "[20]";
                // act.MedDoc is dereferenced without a check; a null value throws and triggers the
                // cleanup in the catch block.
                object replaceWith20 = act.MedDoc.MedDocName;
                findObject24.Execute(ref findText20, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith20, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject25 = doc.Sections[1].Range.Find;
                object findText22 = "[22]";
                // act.DopDoc goes into "[22]" unchanged, without the splitting applied to the
                // purpose and the conclusion.
                object replaceWith22 = act.DopDoc;
                findObject25.Execute(ref findText22, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith22, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject26 = doc.Sections[1].Range.Find;
                object findText23 = "[23]";
                // conclusion1 to conclusion8 fill "[23]" to "[30]" in order. Pieces left empty by
                // a shorter conclusion turn their markers into empty text.
                object replaceWith23 = conclusion1;
                findObject26.Execute(ref findText23, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith23, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject27 = doc.Sections[1].Range.Find;
                object findText24 = "[24]";
                object replaceWith24 = conclusion2;
                findObject27.Execute(ref findText24, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith24, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject28 = doc.Sections[1].Range.Find;
                object findText25 = "[25]";
                object replaceWith25 = conclusion3;
                findObject28.Execute(ref findText25, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith25, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject29 = doc.Sections[1].Range.Find;
                object findText26 = "[26]";
                object replaceWith26 = conclusion4;
                findObject29.Execute(ref findText26, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith26, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject30 = doc.Sections[1].Range.Find;
                object findText27 = "[27]";
                object replaceWith27 = conclusion5;
                findObject30.Execute(ref findText27, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith27, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject31 = doc.Sections[1].Range.Find;
                object findText28 = "[28]";
                object replaceWith28 = conclusion6;
                findObject31.Execute(ref findText28, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith28, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject32 = doc.Sections[1].Range.Find;
                object findText29 = "[29]";
                object replaceWith29 = conclusion7;
                findObject32.Execute(ref findText29, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith29, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject33 = doc.Sections[1].Range.Find;
                object findText30 = "[30]";
                object replaceWith30 = conclusion8;
                findObject33.Execute(ref findText30, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith30, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject34 = doc.Sections[1].Range.Find;
                object findText38 = "[38]";
                // conclusion9 to conclusion23 fill "[38]" to "[52]". The numbering skips "[31]" to
                // "[37]", which hold other fields.
                object replaceWith38 = conclusion9;
                findObject34.Execute(ref findText38, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith38, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject35 = doc.Sections[1].Range.Find;
                object findText39 = "[39]";
                object replaceWith39 = conclusion10;
                findObject35.Execute(ref findText39, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith39, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject36 = doc.Sections[1].Range.Find;
                object findText40 = "[40]";
                object replaceWith40 = conclusion11;
                findObject36.Execute(ref findText40, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith40, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject37 = doc.Sections[1].Range.Find;
                object findText41 = "[41]";
                object replaceWith41 = conclusion12;
                findObject37.Execute(ref findText41, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith41, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject38 = doc.Sections[1].Range.Find;
                object findText42 = "[42]";
                object replaceWith42 = conclusion13;
                findObject38.Execute(ref findText42, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith42, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject39 = doc.Sections[1].Range.Find;
                object findText43 = "[43]";
                object replaceWith43 = conclusion14;
                findObject39.Execute(ref findText43, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith43, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject40 = doc.Sections[1].Range.Find;
                object findText44 = "[44]";
                object replaceWith44 = conclusion15;
                findObject40.Execute(ref findText44, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith44, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject41 = doc.Sections[1].Range.Find;
                object findText45 = "[45]";
                object replaceWith45 = conclusion16;
                findObject41.Execute(ref findText45, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith45, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject42 = doc.Sections[1].Range.Find;
                object findText46 = "[46]";
                object replaceWith46 = conclusion17;
                findObject42.Execute(ref findText46, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith46, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject43 = doc.Sections[1].Range.Find;
                object findText47 = "[47]";
                object replaceWith47 = conclusion18;
                findObject43.Execute(ref findText47, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith47, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject44 = doc.Sections[1].Range.Find;
                object findText48 = "[48]";
                object replaceWith48 = conclusion19;
                findObject44.Execute(ref findText48, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith48, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject45 = doc.Sections[1].Range.Find;
                object findText49 = "[49]";
                object replaceWith49 = conclusion20;
                findObject45.Execute(ref findText49, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith49, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject46 = doc.Sections[1].Range.Find;
                object findText50 = "[50]";
                object replaceWith50 = conclusion21;
                findObject46.Execute(ref findText50, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith50, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject47 = doc.Sections[1].Range.Find;
                object findText51 = "[51]";
                object replaceWith51 = conclusion22;
                findObject47.Execute(ref findText51, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith51, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject48 = doc.Sections[1].Range.Find;
                object findText52 = "[52]";
                object replaceWith52 = conclusion23;
                findObject48.Execute(ref findText52, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith52, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject49 = doc.Sections[1].Range.Find;
                object findText53 = "[53]";
                // conclusion24 is empty unless the conclusion is longer than 5865 characters; then
                // it holds the whole tail. It reaches "[53]" through WriteAllButLastPiece, called
                // while the marker is still in the section.
                object replaceWith53 = WriteAllButLastPiece(doc.Sections[1], "[53]", conclusion24);
                findObject49.Execute(ref findText53, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith53, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject50 = doc.Sections[1].Range.Find;
                object findText31 = "[31]";
                // Without an expertise, "[31]" is replaced with an empty string, so the marker is
                // cleared in every case.
                object replaceWith31 = exp != null ? exp.Doctor : "";
                findObject50.Execute(ref findText31, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith31, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject51 = doc.Sections[1].Range.Find;
                object findText32 = "[32]";
                // act.Director is dereferenced directly; its full name fills "[32]".
                object replaceWith32 = act.Director.FullName;
                findObject51.Execute(ref findText32, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith32, ref missing, ref missing, ref missing, ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findObject52 = doc.Sections[1].Range.Find;
                object findText33 = "[33]";
                // "[33]" is always cleared; no data goes into it.
                object replaceWith33 = "";
                findObject52.Execute(ref findText33, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replaceWith33, ref missing, ref missing, ref missing, ref missing, ref missing);
            }
            catch (Exception ex)
            {
                // doc is non-null only if Documents.Add succeeded. In that case the document is
                // closed with SaveChanges false, so nothing is written to disk.
                if (doc != null)
                {
                    doc.Close(ref readOnly, ref missing, ref missing);
                }
                // Quits the Word process started at the top. Visible was never set, so without
                // this call a hidden Word instance would keep running.
                w.Quit(ref missing, ref missing, ref missing);
                // Drops this method's references to the COM wrappers before the exception leaves
                // the method.
                doc = null;
                w = null;
                // Passes the failure on to the caller, so whoever started the act generation sees
                // the exception.
                throw ex;
            }
            // Reached only when every replacement succeeded. It shows Word with the filled,
            // unsaved document and leaves saving, printing and closing to the user. Word is not
            // quit here.
            w.Visible = true;
        }
    }
}
