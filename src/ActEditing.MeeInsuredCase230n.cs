/*
 * Fills a Word template for the 230n act from an Act and an Expertise, then leaves the filled
 * document open in a visible Word window. The long free texts (main diagnosis, extra diagnosis,
 * purpose and conclusion) are first cut into pieces that fit Word's 255-character limit on
 * replacement text. Word is then started, a document is created from the template, and bracketed
 * numeric placeholders in its first section are replaced one by one with act fields, expertise
 * fields and computed values. The overflow beyond the fixed pieces of a text is handed to
 * WriteAllButLastPiece before its placeholder is replaced. If any step throws, the document is
 * closed unsaved, Word is quit and the exception is rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Interop;
using System.ComponentModel.DataAnnotations;

using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace ActsExpertise
{
	/// <summary>
	/// Логика взаимодействия для ActEditing.xaml
	/// </summary>
	public partial class ActEditing : Window
	{

        #region Новый страховой случай 230n

        /// <summary>
        /// Builds the document in two phases: pure string preparation first, then a fixed sequence
        /// of Find.Execute replacements. The string phase runs inside the try, so an exception
        /// there still goes through the Word cleanup in the catch. The method returns nothing. On
        /// success its visible result is the Word window with the new, unsaved document; nothing is
        /// written to disk here.
        /// </summary>
        public void мээ_страхового_случая_230n(Act act, Expertise exp)
        {
            // The penalty calculator is chosen by the act's year and month. It is used only for
            // the amount written to [16].
            IPenaltyCalculator calc = PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month);

            // Passed for every optional COM argument that is not supplied, so Word applies its own
            // default for that argument.
            object missing = System.Type.Missing;
            // Used only when closing the document in the catch block, so a failed run discards the
            // partly filled document instead of saving it.
            object saveChanges = false;
            // Starts a separate Word instance. An automation-created Word application is not shown
            // until Visible is set, which happens only after every placeholder has been filled.
            Word._Application wApp = new Word.Application();
            // Stays null until Documents.Add succeeds. The catch block checks it so that it does
            // not try to close a document that was never created.
            Word._Document wDoc = null;

            try
            {                
                #region ЭКСПЕРТИЗА

                //ЭКСПЕРТИЗА        
                string exp_diag1 = "";
                string exp_diag2 = "";

                // A null main diagnosis leaves both pieces empty, so [34] and [35] are later
                // replaced with empty text.
                if (exp.OsnDiag != null)
                {
                    // The cut is at 253 rather than 255 because [34] prefixes the first piece with
                    // ", ", bringing it to exactly 255 characters. Example: a 300-character
                    // diagnosis gives 253 characters in exp_diag1 and 47 in exp_diag2.
                    if (exp.OsnDiag.Length > 253)
                    {
                        exp_diag1 = exp.OsnDiag.Substring(0, 253);
                        exp_diag2 = exp.OsnDiag.Substring(253);
                    }
                    else
                    {
                        exp_diag1 = exp.OsnDiag;
                    }
                }

                string diag_DIG1 = "";
                string diag_DIG2 = "";

                if (exp.DopDiag != null)
                {
                    // The extra diagnosis goes to [21] with no prefix, so the full 255 characters
                    // are available. Example: 400 characters give 255 in diag_DIG1 and 145 in
                    // diag_DIG2. Exactly 255 characters stays in diag_DIG1 and leaves diag_DIG2
                    // empty.
                    if (exp.DopDiag.Length > 255)
                    {
                        diag_DIG1 = exp.DopDiag.Substring(0, 255);
                        diag_DIG2 = exp.DopDiag.Substring(255);
                    }
                    else
                    {
                        diag_DIG1 = exp.DopDiag;
                    }
                }


                // Both pieces default to empty, so a null purpose still replaces [17] and [37]
                // with nothing.
                string stacom1 = "";
                string stacom2 = "";

                if (act.PurposeExp != null)
                {
                    // The purpose text is split the same way, with the first 255 characters going
                    // to [17] and the rest to [37]. Any remainder longer than 255 is written in
                    // steps.
                    if (act.PurposeExp.Length > 255)
                    {
                        stacom1 = act.PurposeExp.Substring(0, 255);
                        stacom2 = act.PurposeExp.Substring(255);
                    }
                    else
                    {
                        stacom1 = act.PurposeExp;
                    }
                }
                #endregion
                
                #region НАЙДЕННОЕ УСЛОВИЕ
                //Найденное условие
                string stacom4 = "";
                // Together with stacom4 these are 24 slots, one per 255-character piece of the
                // conclusion. In order they go to [23]–[30], then [38]–[52], and the last one
                // (stacom63) goes to [53]. Slots that the text does not reach keep "" and blank
                // their placeholders.
                string stacom41 = "";
                string stacom42 = "";
                string stacom43 = "";
                string stacom44 = "";
                string stacom45 = "";
                string stacom46 = "";
                string stacom47 = "";
                string stacom48 = "";
                string stacom49 = "";
                string stacom50 = "";
                string stacom51 = "";
                string stacom52 = "";
                string stacom53 = "";
                string stacom54 = "";
                string stacom55 = "";
                string stacom56 = "";
                string stacom57 = "";
                string stacom58 = "";
                string stacom59 = "";
                string stacom60 = "";
                string stacom61 = "";
                string stacom62 = "";
                string stacom63 = "";


                // A null conclusion leaves all 24 slots empty.
                if (act.Conclusion != null)
                {
                    // The thresholds are multiples of 255, and the else-if chain picks the first
                    // one the length exceeds. That branch fills every slot before it with a full
                    // 255-character piece and puts the rest of the text, 1 to 255 characters, into
                    // the next slot. Each threshold equals the end of the last fixed piece in its
                    // branch, so no Substring call can run past the end of the string.
                    if (act.Conclusion.Length > 5865)
                    {
                        // Length over 5865: 23 full pieces at offsets 0, 255, …, 5610. This is the
                        // only branch whose remainder, stacom63 taken from 5865 onward, has no
                        // upper bound; it is passed through WriteAllButLastPiece at [53].
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315, 255);

                        stacom54 = act.Conclusion.Substring(3570, 255);
                        stacom55 = act.Conclusion.Substring(3825, 255);

                        stacom56 = act.Conclusion.Substring(4080, 255);
                        stacom57 = act.Conclusion.Substring(4335, 255);

                        stacom58 = act.Conclusion.Substring(4590, 255);
                        stacom59 = act.Conclusion.Substring(4845, 255);

                        stacom60 = act.Conclusion.Substring(5100, 255);
                        stacom61 = act.Conclusion.Substring(5355, 255);

                        stacom62 = act.Conclusion.Substring(5610, 255);
                        stacom63 = act.Conclusion.Substring(5865);                       
                    }

                    else if (act.Conclusion.Length > 5610)
                    {
                        // Length 5611–5865: 22 full pieces through stacom61, and stacom62 gets the
                        // 1–255 characters from offset 5610. stacom63 stays empty.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315, 255);

                        stacom54 = act.Conclusion.Substring(3570, 255);
                        stacom55 = act.Conclusion.Substring(3825, 255);

                        stacom56 = act.Conclusion.Substring(4080, 255);
                        stacom57 = act.Conclusion.Substring(4335, 255);

                        stacom58 = act.Conclusion.Substring(4590, 255);
                        stacom59 = act.Conclusion.Substring(4845, 255);

                        stacom60 = act.Conclusion.Substring(5100, 255);
                        stacom61 = act.Conclusion.Substring(5355, 255);

                        stacom62 = act.Conclusion.Substring(5610);
                    }

                    else if (act.Conclusion.Length > 5355)
                    {
                        // Length 5356–5610: 21 full pieces, with the tail from offset 5355 in
                        // stacom61.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315, 255);

                        stacom54 = act.Conclusion.Substring(3570, 255);
                        stacom55 = act.Conclusion.Substring(3825, 255);

                        stacom56 = act.Conclusion.Substring(4080, 255);
                        stacom57 = act.Conclusion.Substring(4335, 255);

                        stacom58 = act.Conclusion.Substring(4590, 255);
                        stacom59 = act.Conclusion.Substring(4845, 255);

                        stacom60 = act.Conclusion.Substring(5100, 255);
                        stacom61 = act.Conclusion.Substring(5355);
                    }

                    else if (act.Conclusion.Length > 5100)
                    {
                        // Length 5101–5355: 20 full pieces, with the tail from offset 5100 in
                        // stacom60.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315, 255);

                        stacom54 = act.Conclusion.Substring(3570, 255);
                        stacom55 = act.Conclusion.Substring(3825, 255);

                        stacom56 = act.Conclusion.Substring(4080, 255);
                        stacom57 = act.Conclusion.Substring(4335, 255);

                        stacom58 = act.Conclusion.Substring(4590, 255);
                        stacom59 = act.Conclusion.Substring(4845, 255);

                        stacom60 = act.Conclusion.Substring(5100);
                    }

                    else if (act.Conclusion.Length > 4845)
                    {
                        // Length 4846–5100: 19 full pieces through stacom58, with the tail from
                        // offset 4845 in stacom59.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315, 255);

                        stacom54 = act.Conclusion.Substring(3570, 255);
                        stacom55 = act.Conclusion.Substring(3825, 255);

                        stacom56 = act.Conclusion.Substring(4080, 255);
                        stacom57 = act.Conclusion.Substring(4335, 255);

                        stacom58 = act.Conclusion.Substring(4590, 255);
                        stacom59 = act.Conclusion.Substring(4845);
                    }

                    else if (act.Conclusion.Length > 4590)
                    {
                        // Length 4591–4845: 18 full pieces, with the tail from offset 4590 in
                        // stacom58.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315, 255);

                        stacom54 = act.Conclusion.Substring(3570, 255);
                        stacom55 = act.Conclusion.Substring(3825, 255);

                        stacom56 = act.Conclusion.Substring(4080, 255);
                        stacom57 = act.Conclusion.Substring(4335, 255);

                        stacom58 = act.Conclusion.Substring(4590);
                    }

                    else if (act.Conclusion.Length > 4335)
                    {
                        // Length 4336–4590: 17 full pieces, with the tail from offset 4335 in
                        // stacom57.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315, 255);

                        stacom54 = act.Conclusion.Substring(3570, 255);
                        stacom55 = act.Conclusion.Substring(3825, 255);

                        stacom56 = act.Conclusion.Substring(4080, 255);
                        stacom57 = act.Conclusion.Substring(4335);
                    }

                    else if (act.Conclusion.Length > 4080)
                    {
                        // Length 4081–4335: 16 full pieces, with the tail from offset 4080 in
                        // stacom56.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315, 255);

                        stacom54 = act.Conclusion.Substring(3570, 255);
                        stacom55 = act.Conclusion.Substring(3825, 255);

                        stacom56 = act.Conclusion.Substring(4080);
                    }

                    else if (act.Conclusion.Length > 3825)
                    {
                        // Length 3826–4080: 15 full pieces, with the tail from offset 3825 in
                        // stacom55.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315, 255);

                        stacom54 = act.Conclusion.Substring(3570, 255);
                        stacom55 = act.Conclusion.Substring(3825);
                    }

                    else if (act.Conclusion.Length > 3570)
                    {
                        // Length 3571–3825: 14 full pieces, with the tail from offset 3570 in
                        // stacom54.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315, 255);

                        stacom54 = act.Conclusion.Substring(3570);        
                    }

                    else if (act.Conclusion.Length > 3315)
                    {
                        // Length 3316–3570: 13 full pieces, with the tail from offset 3315 in
                        // stacom53.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060, 255);
                        stacom53 = act.Conclusion.Substring(3315);                    
                    }

                    else if (act.Conclusion.Length > 3060)
                    {
                        // Length 3061–3315: 12 full pieces, with the tail from offset 3060 in
                        // stacom52.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805, 255);

                        stacom52 = act.Conclusion.Substring(3060);                     
                    }

                    else if (act.Conclusion.Length > 2805)
                    {
                        // Length 2806–3060: 11 full pieces, with the tail from offset 2805 in
                        // stacom51.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550, 255);
                        stacom51 = act.Conclusion.Substring(2805);                       
                    }

                    else if (act.Conclusion.Length > 2550)
                    {
                        // Length 2551–2805: 10 full pieces, with the tail from offset 2550 in
                        // stacom50.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295, 255);

                        stacom50 = act.Conclusion.Substring(2550);  
                    }

                    else if (act.Conclusion.Length > 2295)
                    {
                        // Length 2296–2550: 9 full pieces, with the tail from offset 2295 in
                        // stacom49.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040, 255);
                        stacom49 = act.Conclusion.Substring(2295);  
                    }

                    else if (act.Conclusion.Length > 2040)
                    {
                        // Length 2041–2295: 8 full pieces filling [23]–[30], with the tail from
                        // offset 2040 in stacom48, which goes to [38].
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785, 255);

                        stacom48 = act.Conclusion.Substring(2040);
                    }

                    else if (act.Conclusion.Length > 1785)
                    {
                        // Length 1786–2040: 7 full pieces, with the tail from offset 1785 in
                        // stacom47.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530, 255);
                        stacom47 = act.Conclusion.Substring(1785);
                    }

                    else if (act.Conclusion.Length > 1530)
                    {
                        // Length 1531–1785: 6 full pieces, with the tail from offset 1530 in
                        // stacom46.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275, 255);

                        stacom46 = act.Conclusion.Substring(1530);
                    }

                    else if (act.Conclusion.Length > 1275)
                    {
                        // Length 1276–1530: 5 full pieces, with the tail from offset 1275 in
                        // stacom45.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020, 255);
                        stacom45 = act.Conclusion.Substring(1275);
                    }

                    else if (act.Conclusion.Length > 1020)
                    {
                        // Length 1021–1275: 4 full pieces, with the tail from offset 1020 in
                        // stacom44.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765, 255);

                        stacom44 = act.Conclusion.Substring(1020);
                    }

                    else if (act.Conclusion.Length > 765)
                    {
                        // Length 766–1020: 3 full pieces, with the tail from offset 765 in
                        // stacom43.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510, 255);
                        stacom43 = act.Conclusion.Substring(765);
                    }

                    else if (act.Conclusion.Length > 510)
                    {
                        // Length 511–765: 2 full pieces, with the tail in stacom42. Example: 600
                        // characters give 0–254 in stacom4, 255–509 in stacom41 and 90 characters
                        // in stacom42. Exactly 510 characters falls to the next branch instead,
                        // with stacom41 holding a full 255.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255, 255);

                        stacom42 = act.Conclusion.Substring(510);
                    }

                    else if (act.Conclusion.Length > 255)
                    {
                        // Length 256–510: one full piece, with the rest (1–255 characters) in
                        // stacom41.
                        stacom4 = act.Conclusion.Substring(0, 255);
                        stacom41 = act.Conclusion.Substring(255);
                    }

                    else
                    {
                        // Length 0–255 fits in a single replacement, so the whole text goes to
                        // [23].
                        stacom4 = act.Conclusion;
                    }
                } 

                #endregion

                #region ПРО ДАТЫ
                // Genitive month names indexed from zero. DateStarts.Month runs 1–12, so [57]
                // reads month[Month - 1].
                string[] month = { "января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря" };
                // Difference between the event's end and start. It is used only for the inclusive
                // day count at [60].
                var span = exp.Event.EndDate - exp.Event.StartDate;
                #endregion

                // The template path is resolved against the process's current working directory,
                // so it depends on where the program was started from rather than on where the
                // executable is.
                object path = Environment.CurrentDirectory + @"\Templates\Приложение3_230n.dot";
                // Adding a document from the template creates a new document based on it; the
                // template file itself is not the one being filled.
                wDoc = wApp.Documents.Add(ref path, ref missing, ref missing, ref missing);

                // Word collections are 1-based, so this is the first section. Every Find.Execute
                // below searches only this section's range.
                var page = wDoc.Sections[1];
                // In each Find.Execute call the first argument is the text to find and the tenth
                // is the replacement text; the other arguments are left to Word's defaults. The
                // placeholders are literal bracketed numbers, so "[3]" does not match inside
                // "[33]" because the closing bracket must follow the 3.
                object para = "[0]"; page.Range.Find.Execute(ref para, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.ActNumber, ref missing, ref missing, ref missing, ref missing, ref missing);
                // The act's start date in the template's quoted-day, long-month, year-with-г
                // pattern. Month names come from the current culture.
                object para1 = "[1]"; page.Range.Find.Execute(ref para1, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.DateStarts.ToString("«dd» MMMM yyyyг"), ref missing, ref missing, ref missing, ref missing, ref missing);
                object para2 = "[2]"; page.Range.Find.Execute(ref para2, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.OwnerName, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para3 = "[3]"; page.Range.Find.Execute(ref para3, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.Expert.FullName, ref missing, ref missing, ref missing, ref missing, ref missing);
                // An ExpTypeId of 0 selects "плановая"; any other value selects "целевая".
                object para4 = "[4]"; page.Range.Find.Execute(ref para4, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.ExpTypeId == 0 ? "плановая" : "целевая", ref missing, ref missing, ref missing, ref missing, ref missing);
                // Name and address of the medical organisation, joined by ", ".
                object para5 = "[5]"; page.Range.Find.Execute(ref para5, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.MedOrg.Name + ", " + act.MedOrg.Address, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para6 = "[6]"; page.Range.Find.Execute(ref para6, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.MTypeString, ref missing, ref missing, ref missing, ref missing, ref missing);
                // The period runs from day 1 of Year/Month to the last day of YearEnd/MonthEnd,
                // found with DaysInMonth. For example, MonthEnd 2 in a non-leap year ends on day
                // 28. The casts suggest these properties are not int, and each must hold a valid
                // year or month for the DateTime constructor.
                object para7 = "[7]"; page.Range.Find.Execute(ref para7, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, "с " + new DateTime((int)act.Year, (int)act.Month, 1).ToString("«dd» MMMM yyyyг.") + " по " + new DateTime((int)act.YearEnd, (int)act.MonthEnd, DateTime.DaysInMonth((int)act.YearEnd, (int)act.MonthEnd)).ToString("«dd» MMMM yyyyг."), ref missing, ref missing, ref missing, ref missing, ref missing);
                // A null report number becomes "", so the placeholder is removed rather than given
                // a null replacement.
                object para54 = "[54]"; page.Range.Find.Execute(ref para54, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.ReportNumber != null ? act.ReportNumber : "", ref missing, ref missing, ref missing, ref missing, ref missing);
                // Difference between the event's fp_tp and the expertise's nfp_tp. The two terms
                // themselves are written separately to [13] and [15].
                object para55 = "[55]"; page.Range.Find.Execute(ref para55, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, exp.Event.fp_tp - exp.nfp_tp, ref missing, ref missing, ref missing, ref missing, ref missing);
                // Day, month name and year of DateStarts are also written as separate parts to
                // [56], [57] and [58].
                object para56 = "[56]"; page.Range.Find.Execute(ref para56, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.DateStarts.Day, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para57 = "[57]"; page.Range.Find.Execute(ref para57, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, month[act.DateStarts.Month - 1], ref missing, ref missing, ref missing, ref missing, ref missing);
                // Two-digit year by subtracting 2000: 2024 gives 24, and 2005 gives 5 with no
                // leading zero.
                object para58 = "[58]"; page.Range.Find.Execute(ref para58, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.DateStarts.Year - 2000, ref missing, ref missing, ref missing, ref missing, ref missing);
                // The same sanction code is written again to [14] further down.
                object para59 = "[59]"; page.Range.Find.Execute(ref para59, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, exp.Sanction.Code, ref missing, ref missing, ref missing, ref missing, ref missing);
                // Adding 1 counts both ends of the period. An event that starts and ends on the
                // same day gives 0 + 1 = "1 дн.".
                object para60 = "[60]"; page.Range.Find.Execute(ref para60, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, (span.Days + 1) + " дн.", ref missing, ref missing, ref missing, ref missing, ref missing);
                // Fills the event, diagnosis and penalty placeholders from the expertise.
                if (exp != null)
                {                    
                    object para9 = "[9]"; page.Range.Find.Execute(ref para9, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, exp.Event.PolicyNumber, ref missing, ref missing, ref missing, ref missing, ref missing);
                    object para10 = "[10]"; page.Range.Find.Execute(ref para10, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, "№ " + exp.Event.DocNumber, ref missing, ref missing, ref missing, ref missing, ref missing);
                    object para11 = "[11]"; page.Range.Find.Execute(ref para11, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, exp.Event.Diag, ref missing, ref missing, ref missing, ref missing, ref missing);
                    // The ", " prefix is added only when the first piece is longer than 1
                    // character, so an empty diagnosis leaves [34] blank. Because of the 253 cut
                    // above, a prefixed value is at most 255 characters.
                    object para34 = "[34]"; page.Range.Find.Execute(ref para34, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, exp_diag1.Length > 1 ? ", " + exp_diag1 : exp_diag1, ref missing, ref missing, ref missing, ref missing, ref missing);
                    // C# evaluates arguments before the call, so WriteAllButLastPiece runs with
                    // the page and "[35]" before this Execute. Its return value becomes the
                    // replacement text for [35].
                    object para35 = "[35]"; page.Range.Find.Execute(ref para35, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, WriteAllButLastPiece(page, "[35]", exp_diag2), ref missing, ref missing, ref missing, ref missing, ref missing);
                    // The event's start and end dates, in the same pattern used for the act's
                    // dates.
                    object para12 = "[12]"; page.Range.Find.Execute(ref para12, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, "с " + exp.Event.StartDate.ToString("«dd» MMMM yyyyг.") + " по " + exp.Event.EndDate.ToString("«dd» MMMM yyyyг."), ref missing, ref missing, ref missing, ref missing, ref missing);
                    object para13 = "[13]"; page.Range.Find.Execute(ref para13, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, exp.Event.fp_tp, ref missing, ref missing, ref missing, ref missing, ref missing);
                    object para14 = "[14]"; page.Range.Find.Execute(ref para14, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, exp.Sanction.Code, ref missing, ref missing, ref missing, ref missing, ref missing);
                    object para15 = "[15]"; page.Range.Find.Execute(ref para15, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, exp.nfp_tp, ref missing, ref missing, ref missing, ref missing, ref missing);
                    // The penalty for the act's period is scaled by exp.fine as a percentage and
                    // formatted with at least two integer digits and two decimals. For example,
                    // 1000 × 30 / 100 gives "300.00" and 5.5 gives "05.50". The decimal separator
                    // follows the current culture.
                    object para16 = "[16]"; page.Range.Find.Execute(ref para16, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, (calc.CalculatePenalty(act) * (decimal)exp.fine / (decimal)100).ToString("00.00"), ref missing, ref missing, ref missing, ref missing, ref missing);
                    // The first part of the extra diagnosis, up to 255 characters, with no prefix.
                    object para21 = "[21]"; page.Range.Find.Execute(ref para21, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, diag_DIG1, ref missing, ref missing, ref missing, ref missing, ref missing);
                    // The extra diagnosis overflow is handled as at [35]. WriteAllButLastPiece is
                    // called with "[36]" before this Execute runs.
                    object para36 = "[36]"; page.Range.Find.Execute(ref para36, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, WriteAllButLastPiece(page, "[36]", diag_DIG2), ref missing, ref missing, ref missing, ref missing, ref missing);
                }

                // The purpose pieces follow the same order: the first 255 characters to [17], and
                // the rest passed through WriteAllButLastPiece for [37].
                object para17 = "[17]"; page.Range.Find.Execute(ref para17, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom1, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para37 = "[37]"; page.Range.Find.Execute(ref para37, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, WriteAllButLastPiece(page, "[37]", stacom2), ref missing, ref missing, ref missing, ref missing, ref missing);
                // Start and end dates of the expertise, written to [18] and [19].
                object para18 = "[18]"; page.Range.Find.Execute(ref para18, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.DateStartExp.ToString("«dd» MMMM yyyyг."), ref missing, ref missing, ref missing, ref missing, ref missing);
                object para19 = "[19]"; page.Range.Find.Execute(ref para19, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.DateEndExp.ToString("«dd» MMMM yyyyг."), ref missing, ref missing, ref missing, ref missing, ref missing);
                object para20 = "[20]"; page.Range.Find.Execute(ref para20, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.MedDoc.MedDocName, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para22 = "[22]"; page.Range.Find.Execute(ref para22, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.DopDoc, ref missing, ref missing, ref missing, ref missing, ref missing);
                // The conclusion pieces are written in text order. The first eight go to
                // [23]–[30], and the sequence then continues at [38], since [31]–[37] hold other
                // fields.
                object para23 = "[23]"; page.Range.Find.Execute(ref para23, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom4, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para24 = "[24]"; page.Range.Find.Execute(ref para24, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom41, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para25 = "[25]"; page.Range.Find.Execute(ref para25, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom42, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para26 = "[26]"; page.Range.Find.Execute(ref para26, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom43, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para27 = "[27]"; page.Range.Find.Execute(ref para27, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom44, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para28 = "[28]"; page.Range.Find.Execute(ref para28, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom45, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para29 = "[29]"; page.Range.Find.Execute(ref para29, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom46, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para30 = "[30]"; page.Range.Find.Execute(ref para30, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom47, ref missing, ref missing, ref missing, ref missing, ref missing);
                // The ninth piece onward continues the conclusion at [38]–[52]. Empty slots remove
                // their placeholders, so a short conclusion leaves no bracketed markers behind.
                object para38 = "[38]"; page.Range.Find.Execute(ref para38, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom48, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para39 = "[39]"; page.Range.Find.Execute(ref para39, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom49, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para40 = "[40]"; page.Range.Find.Execute(ref para40, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom50, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para41 = "[41]"; page.Range.Find.Execute(ref para41, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom51, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para42 = "[42]"; page.Range.Find.Execute(ref para42, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom52, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para43 = "[43]"; page.Range.Find.Execute(ref para43, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom53, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para44 = "[44]"; page.Range.Find.Execute(ref para44, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom54, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para45 = "[45]"; page.Range.Find.Execute(ref para45, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom55, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para46 = "[46]"; page.Range.Find.Execute(ref para46, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom56, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para47 = "[47]"; page.Range.Find.Execute(ref para47, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom57, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para48 = "[48]"; page.Range.Find.Execute(ref para48, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom58, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para49 = "[49]"; page.Range.Find.Execute(ref para49, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom59, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para50 = "[50]"; page.Range.Find.Execute(ref para50, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom60, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para51 = "[51]"; page.Range.Find.Execute(ref para51, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom61, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para52 = "[52]"; page.Range.Find.Execute(ref para52, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, stacom62, ref missing, ref missing, ref missing, ref missing, ref missing);
                // The 24th slot is the only conclusion piece that can exceed 255 characters. It is
                // passed through WriteAllButLastPiece with "[53]" before this replacement, as with
                // the other overflow placeholders.
                object para53 = "[53]"; page.Range.Find.Execute(ref para53, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, WriteAllButLastPiece(page, "[53]", stacom63), ref missing, ref missing, ref missing, ref missing, ref missing);
                // The doctor, the director's name and the expert's name fill the signature
                // placeholders. The expert's name also appears earlier at [3].
                object para31 = "[31]"; page.Range.Find.Execute(ref para31, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, exp.Doctor, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para32 = "[32]"; page.Range.Find.Execute(ref para32, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.Director.FullName, ref missing, ref missing, ref missing, ref missing, ref missing);
                object para33 = "[33]"; page.Range.Find.Execute(ref para33, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, act.Expert.FullName, ref missing, ref missing, ref missing, ref missing, ref missing);
            }

            catch (Exception ex)
            {
                // Reached on any exception from string cutting, template loading or replacement.
                // The document exists only if Documents.Add succeeded, and it is closed without
                // saving.
                if (wDoc != null)
                    wDoc.Close(ref saveChanges, ref missing, ref missing);
                // The Word instance started by this method is quit so it does not remain running
                // hidden after the failure.
                wApp.Quit(ref missing, ref missing, ref missing);
                // Clearing the references drops this method's hold on the COM objects before the
                // exception leaves the method.
                wDoc = null;
                wApp = null;
                // The original exception is passed to the caller after cleanup, so the failure is
                // not silently swallowed.
                throw ex;
            }

            // Reached only after every placeholder has been processed. Showing Word hands the
            // filled, unsaved document to the user; the method neither saves it nor quits Word.
            wApp.Visible = true;
        }

        #endregion

    }
}
