/*
 * Builds a Word report for one act: it opens a new document from a .dot template, writes the act's
 * fields into bracketed numbered markers in the first section, and lists each of the act's
 * expertises as a row of the document's first table. Long texts are cut into 255-character pieces
 * before they are written. The purpose goes into two markers and the conclusion into twenty-four.
 * A penalty calculator chosen by the act's year and month supplies the factor for the penalty
 * amount. On an error inside the try block, the document is closed unsaved, Word is quit and the
 * exception goes on to the caller. On success, Word is shown with the filled, unsaved document.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FirebirdSql.Data.FirebirdClient;
using Word = Microsoft.Office.Interop.Word;
using System.Reflection;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;

namespace ActsExpertise
{
    /// <summary>
    /// Interaction logic for ActEditing.xaml
    /// </summary>    
    public partial class ActEditing : Window, System.Windows.Markup.IComponentConnector
    {
        
        /// <summary>
        /// Fills the report for the given act and leaves it open in a visible Word window; nothing
        /// is saved or returned. The code dereferences act.Expert, act.Reason, act.MedOrg,
        /// act.MedDoc, act.Director, act.Expertises and each expertise's Event without null checks.
        /// A null one throws inside the try, which closes the document and quits Word before the
        /// exception is rethrown. A null act throws on the first line, before Word is started.
        /// </summary>
        public void мээ_сводный_230n(Act act)
        {

            // The calculator is chosen from the act's year and month before Word is created. If
            // this lookup throws, no Word process has been started and nothing needs cleaning up.
            // The factor it returns is used only for the [15] amount.
            IPenaltyCalculator penaltyCalculator = PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month);

            Word._Application oWord;
            Word._Document oDoc;
            // Starts a new Word instance over COM. It is created before the try, so a failure here
            // leaves nothing to clean up. A failure anywhere inside the try quits this instance in
            // the catch block.
            oWord = new Word.Application();
            oDoc = null;
            // Missing.Value fills the optional COM parameters that are not used. oFalse is later
            // passed as SaveChanges, so a document closed after an error is discarded rather than
            // saved.
            object oMissing = System.Reflection.Missing.Value;
            object oFalse = false;
            // Everything that may fail once Word is running sits in this block, so the catch can
            // close the document and quit Word.
            try
            {
                // The template path is built from the process's current working directory, not the
                // executable's folder. The Templates folder must be found relative to wherever the
                // process was started.
                object templatePathObj = Environment.CurrentDirectory + "\\Templates\\" + "Приложение4_230n" + ".dot";
                // Adding a document based on the template leaves the .dot file itself unchanged.
                // The filled result exists only as a new, unsaved document. If this call throws,
                // oDoc is still null and the catch only quits Word.
                oDoc = oWord.Documents.Add(ref templatePathObj, ref oMissing, ref oMissing, ref oMissing);
                
                // Word collections are 1-based, so this is the first section. All marker searches
                // below run over this section's range only, so markers must be in its main text.
                Word.Section section = oDoc.Sections[1];
                
                // The conclusion pieces start empty. A piece that a shorter conclusion does not
                // reach keeps the empty string, so its marker is filled with nothing. For a
                // 600-character conclusion, text4 to text24 stay empty and [34] to [54] are
                // blanked.
                string text1 = "";
                string text2 = "";
                string text3 = "";
                string text4 = "";
                string text5 = "";
                string text6 = "";
                string text7 = "";
                string text8 = "";
                string text9 = "";
                string text10 = "";
                string text11 = "";
                string text12 = "";
                string text13 = "";
                string text14 = "";
                string text15 = "";
                string text16 = "";
                string text17 = "";
                string text18 = "";
                string text19 = "";
                string text20 = "";
                string text21 = "";
                string text22 = "";
                string text23 = "";
                string text24 = "";
                
                // Purpose text is split once at 255 characters, for the same ReplaceWith limit.
                // The first part goes to [16] and the rest to [30]; a purposeTwo longer than 255
                // is written in steps. A null purpose blanks both slots.
                string purposeOne = "";
                string purposeTwo = "";
                if (act.PurposeExp != null)
                {
                    if (act.PurposeExp.Length > 255)
                    {
                        // For example, a 300-character purpose gives purposeOne the first 255
                        // characters and purposeTwo the remaining 45.
                        purposeOne = act.PurposeExp.Substring(0, 255);
                        purposeTwo = act.PurposeExp.Substring(255);
                    }
                    else
                    {
                        purposeOne = act.PurposeExp;
                    }
                }

                // The conclusion goes into template slots [31] to [54] in 255-character pieces,
                // because Word's Find.Execute rejects a ReplaceWith string longer than 255
                // characters. Each branch threshold is a multiple of 255, and the last piece of
                // each branch takes the remainder. For example, a length of 600 gives text1 =
                // 0..254, text2 = 255..509 and text3 = 510..599 (90 characters). A conclusion
                // longer than 5865 (23 × 255) puts everything after index 5865 into text24,
                // which is written in steps when longer than 255. A null conclusion leaves all 24
                // pieces empty.
                if (act.Conclusion != null)
                {
                    // The branches are tested from the largest threshold down, and the first true
                    // one wins. A long text therefore never falls into a branch whose last
                    // open-ended Substring would leave a tail over 255 characters. For example, if
                    // the >255 test came first, a 600-character text would put 345 characters into
                    // text2. In every branch, each fixed Substring(start, 255) stays in range,
                    // because the length exceeds the threshold, which is at least start + 255.
                    if (act.Conclusion.Length > 5865)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315, 255);
                        text15 = act.Conclusion.Substring(3570, 255);
                        text16 = act.Conclusion.Substring(3825, 255);
                        text17 = act.Conclusion.Substring(4080, 255);
                        text18 = act.Conclusion.Substring(4335, 255);
                        text19 = act.Conclusion.Substring(4590, 255);
                        text20 = act.Conclusion.Substring(4845, 255);
                        text21 = act.Conclusion.Substring(5100, 255);
                        text22 = act.Conclusion.Substring(5355, 255);
                        text23 = act.Conclusion.Substring(5610, 255);
                        // Only this last piece can be longer than 255 characters. It is passed to
                        // WriteAllButLastPiece for [54] instead of being written directly.
                        text24 = act.Conclusion.Substring(5865);
                    }
                    else if (act.Conclusion.Length > 5610)
                    {
                        // A length of exactly 5865 lands here, not in the branch above, because
                        // that test is strictly greater. Here text23 = Substring(5610) holds
                        // exactly 255 characters and text24 stays empty.
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315, 255);
                        text15 = act.Conclusion.Substring(3570, 255);
                        text16 = act.Conclusion.Substring(3825, 255);
                        text17 = act.Conclusion.Substring(4080, 255);
                        text18 = act.Conclusion.Substring(4335, 255);
                        text19 = act.Conclusion.Substring(4590, 255);
                        text20 = act.Conclusion.Substring(4845, 255);
                        text21 = act.Conclusion.Substring(5100, 255);
                        text22 = act.Conclusion.Substring(5355, 255);
                        text23 = act.Conclusion.Substring(5610);
                    }
                    else if (act.Conclusion.Length > 5355)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315, 255);
                        text15 = act.Conclusion.Substring(3570, 255);
                        text16 = act.Conclusion.Substring(3825, 255);
                        text17 = act.Conclusion.Substring(4080, 255);
                        text18 = act.Conclusion.Substring(4335, 255);
                        text19 = act.Conclusion.Substring(4590, 255);
                        text20 = act.Conclusion.Substring(4845, 255);
                        text21 = act.Conclusion.Substring(5100, 255);
                        text22 = act.Conclusion.Substring(5355);
                    }
                    else if (act.Conclusion.Length > 5100)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315, 255);
                        text15 = act.Conclusion.Substring(3570, 255);
                        text16 = act.Conclusion.Substring(3825, 255);
                        text17 = act.Conclusion.Substring(4080, 255);
                        text18 = act.Conclusion.Substring(4335, 255);
                        text19 = act.Conclusion.Substring(4590, 255);
                        text20 = act.Conclusion.Substring(4845, 255);
                        text21 = act.Conclusion.Substring(5100);
                    }
                    else if (act.Conclusion.Length > 4845)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315, 255);
                        text15 = act.Conclusion.Substring(3570, 255);
                        text16 = act.Conclusion.Substring(3825, 255);
                        text17 = act.Conclusion.Substring(4080, 255);
                        text18 = act.Conclusion.Substring(4335, 255);
                        text19 = act.Conclusion.Substring(4590, 255);
                        text20 = act.Conclusion.Substring(4845);
                    }
                    else if (act.Conclusion.Length > 4590)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315, 255);
                        text15 = act.Conclusion.Substring(3570, 255);
                        text16 = act.Conclusion.Substring(3825, 255);
                        text17 = act.Conclusion.Substring(4080, 255);
                        text18 = act.Conclusion.Substring(4335, 255);
                        text19 = act.Conclusion.Substring(4590);
                    }
                    else if (act.Conclusion.Length > 4335)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315, 255);
                        text15 = act.Conclusion.Substring(3570, 255);
                        text16 = act.Conclusion.Substring(3825, 255);
                        text17 = act.Conclusion.Substring(4080, 255);
                        text18 = act.Conclusion.Substring(4335);
                    }
                    else if (act.Conclusion.Length > 4080)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315, 255);
                        text15 = act.Conclusion.Substring(3570, 255);
                        text16 = act.Conclusion.Substring(3825, 255);
                        text17 = act.Conclusion.Substring(4080);
                    }
                    else if (act.Conclusion.Length > 3825)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315, 255);
                        text15 = act.Conclusion.Substring(3570, 255);
                        text16 = act.Conclusion.Substring(3825);

                    }
                    else if (act.Conclusion.Length > 3570)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315, 255);
                        text15 = act.Conclusion.Substring(3570);
                    }
                    else if (act.Conclusion.Length > 3315)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060, 255);
                        text14 = act.Conclusion.Substring(3315);

                    }
                    else if (act.Conclusion.Length > 3060)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805, 255);
                        text13 = act.Conclusion.Substring(3060);
                    }
                    else if (act.Conclusion.Length > 2805)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550, 255);
                        text12 = act.Conclusion.Substring(2805);

                    }
                    else if (act.Conclusion.Length > 2550)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295, 255);
                        text11 = act.Conclusion.Substring(2550);
                    }
                    else if (act.Conclusion.Length > 2295)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040, 255);
                        text10 = act.Conclusion.Substring(2295);
                    }
                    else if (act.Conclusion.Length > 2040)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785, 255);
                        text9 = act.Conclusion.Substring(2040);

                    }
                    else if (act.Conclusion.Length > 1785)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530, 255);
                        text8 = act.Conclusion.Substring(1785);
                    }
                    else if (act.Conclusion.Length > 1530)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275, 255);
                        text7 = act.Conclusion.Substring(1530);
                    }
                    else if (act.Conclusion.Length > 1275)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020, 255);
                        text6 = act.Conclusion.Substring(1275);
                    }
                    else if (act.Conclusion.Length > 1020)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765, 255);
                        text5 = act.Conclusion.Substring(1020);
                    }
                    else if (act.Conclusion.Length > 765)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510, 255);
                        text4 = act.Conclusion.Substring(765);
                    }
                    else if (act.Conclusion.Length > 510)
                    {
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255, 255);
                        text3 = act.Conclusion.Substring(510);
                    }
                    else if (act.Conclusion.Length > 255)
                    {
                        // A length of 256 lands here: text1 gets 255 characters and text2 a single
                        // character.
                        text1 = act.Conclusion.Substring(0, 255);
                        text2 = act.Conclusion.Substring(255);
                    }
                    else
                    {
                        // Lengths from 0 to 255, including the empty string, use the text as it
                        // stands in text1. All other pieces stay empty.
                        text1 = act.Conclusion;
                    }
                }


                // The one variable holds each marker in turn and is passed by ref, as Find.Execute
                // expects. Each Find is fetched again from section.Range. When a match is found,
                // Word narrows the searched range to that match, so a fresh Range keeps every
                // search covering the whole first section.
                object oEndOfDoc = "[0]"; 
                Word.Find find = section.Range.Find;
                find.Execute(ref oEndOfDoc, ReplaceWith: act.ActNumber);

                find = section.Range.Find;
                oEndOfDoc = "[1]";
                // The start date is written with a custom pattern. The parts between the
                // guillemets and the trailing letter are copied literally, and the day, month name
                // and year come from the current culture.
                find.Execute(ref oEndOfDoc, ReplaceWith: act.DateStarts.ToString("«dd» MMMM yyyyг"));

                find = section.Range.Find;
                oEndOfDoc = "[2]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.OwnerName);

                find = section.Range.Find;
                oEndOfDoc = "[3]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.Expert.FullName);

                find = section.Range.Find;
                oEndOfDoc = "[4]";
                // Reason id 5 gets one of two prefixes before the reason text: the first when the
                // expertise type id is 0, the second for any other id, joined by a space. Every
                // other reason id writes the reason text alone.
                find.Execute(ref oEndOfDoc, ReplaceWith: (act.ReasonId == 5 ? ((act.ExpTypeId == 0 ? "плановая" : "целевая") + " " + act.Reason.Text) : act.Reason.Text));

                find = section.Range.Find;
                oEndOfDoc = "[5]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.MedOrg.Name);


                find = section.Range.Find;
                oEndOfDoc = "[6]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.MTypeString);

                find = section.Range.Find;
                oEndOfDoc = "[7]";
                // The period runs from day 1 of the act's start month to the last day of its end
                // month. DaysInMonth gives that last day: for example, month 2 of a non-leap year
                // gives day 28 and month 4 gives day 30.
                find.Execute(ref oEndOfDoc, ReplaceWith: ("с " + new DateTime((int)act.Year, (int)act.Month, 1).ToString("«dd» MMMM yyyyг.") + " по " + new DateTime((int)act.YearEnd, (int)act.MonthEnd, DateTime.DaysInMonth((int)act.YearEnd, (int)act.MonthEnd)).ToString("«dd» MMMM yyyyг.")));

                find = section.Range.Find;
                oEndOfDoc = "[8]";
                // The number of expertises in the act goes into [8]. It is the same count that
                // decides how many table rows are filled below.
                find.Execute(ref oEndOfDoc, ReplaceWith: act.Expertises.Count);

                find = section.Range.Find;
                oEndOfDoc = "[9]";
                // The same two values, dcount and dpercent, are written twice: to [9] and [10],
                // and again to [12] and [13].
                find.Execute(ref oEndOfDoc, ReplaceWith: act.dcount);

                find = section.Range.Find;
                oEndOfDoc = "[10]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.dpercent);

                find = section.Range.Find;
                oEndOfDoc = "[12]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.dcount);

                find = section.Range.Find;
                oEndOfDoc = "[13]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.dpercent);

                find = section.Range.Find;
                oEndOfDoc = "[14]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.nfpsum);

                find = section.Range.Find;
                oEndOfDoc = "[15]";
                // The amount is fsum times the calculator's factor, formatted with "00.00": at
                // least two integer digits and exactly two decimals. For example, 1000 × 0.3 gives
                // "300.00" and 5.1 gives "05.10".
                find.Execute(ref oEndOfDoc, ReplaceWith: (act.fsum * penaltyCalculator.CalculatePenalty(act)).ToString("00.00"));

                find = section.Range.Find;
                oEndOfDoc = "[16]";
                // The first purpose piece holds at most 255 characters, so it is written directly.
                // The rest of the text goes to [30].
                find.Execute(ref oEndOfDoc, ReplaceWith: purposeOne);

                find = section.Range.Find;
                oEndOfDoc = "[30]";
                // C# evaluates arguments before the call, so WriteAllButLastPiece runs against the
                // section before this Execute. Its return value is what finally replaces [30].
                // With an empty purposeTwo, this is the path that clears [30].
                find.Execute(ref oEndOfDoc, ReplaceWith: WriteAllButLastPiece(section, "[30]", purposeTwo));

                find = section.Range.Find;
                oEndOfDoc = "[17]";
                // The expertise start and end dates use the same pattern as [1], followed by a
                // period.
                find.Execute(ref oEndOfDoc, ReplaceWith: act.DateStartExp.ToString("«dd» MMMM yyyyг."));

                find = section.Range.Find;
                oEndOfDoc = "[18]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.DateEndExp.ToString("«dd» MMMM yyyyг."));

                find = section.Range.Find;
                oEndOfDoc = "[19]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.MedDoc.MedDocName);

                find = section.Range.Find;
                oEndOfDoc = "[20]";
                // The expert's full name appears a second time here, after [3]. The director's
                // name goes into [29].
                find.Execute(ref oEndOfDoc, ReplaceWith: act.Expert.FullName);

                find = section.Range.Find;
                oEndOfDoc = "[29]";
                find.Execute(ref oEndOfDoc, ReplaceWith: act.Director.FullName);

                find = section.Range.Find;
                oEndOfDoc = "[31]";
                // The conclusion pieces go into consecutive markers, [31] for text1 through [53]
                // for text23, in reading order. Each piece is at most 255 characters, so each can
                // be passed straight as ReplaceWith.
                find.Execute(ref oEndOfDoc, ReplaceWith: text1);

                find = section.Range.Find;
                oEndOfDoc = "[32]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text2);

                find = section.Range.Find;
                oEndOfDoc = "[33]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text3);

                find = section.Range.Find;
                oEndOfDoc = "[34]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text4);

                find = section.Range.Find;
                oEndOfDoc = "[35]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text5);

                find = section.Range.Find;
                oEndOfDoc = "[36]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text6);

                find = section.Range.Find;
                oEndOfDoc = "[37]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text7);

                find = section.Range.Find;
                oEndOfDoc = "[38]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text8);

                find = section.Range.Find;
                oEndOfDoc = "[39]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text9);

                find = section.Range.Find;
                oEndOfDoc = "[40]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text10);

                find = section.Range.Find;
                oEndOfDoc = "[41]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text11);

                find = section.Range.Find;
                oEndOfDoc = "[42]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text12);

                find = section.Range.Find;
                oEndOfDoc = "[43]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text13);

                find = section.Range.Find;
                oEndOfDoc = "[44]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text14);

                find = section.Range.Find;
                oEndOfDoc = "[45]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text15);

                find = section.Range.Find;
                oEndOfDoc = "[46]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text16);

                find = section.Range.Find;
                oEndOfDoc = "[47]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text17);

                find = section.Range.Find;
                oEndOfDoc = "[48]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text18);

                find = section.Range.Find;
                oEndOfDoc = "[49]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text19);

                find = section.Range.Find;
                oEndOfDoc = "[50]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text20);

                find = section.Range.Find;
                oEndOfDoc = "[51]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text21);

                find = section.Range.Find;
                oEndOfDoc = "[52]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text22);

                find = section.Range.Find;
                oEndOfDoc = "[53]";
                find.Execute(ref oEndOfDoc, ReplaceWith: text23);

                find = section.Range.Find;
                oEndOfDoc = "[54]";
                // As with [30], the helper runs before this Execute and receives text24, which may
                // exceed 255 characters. Its return value replaces [54]. When the conclusion is
                // 5865 characters or fewer, text24 is empty.
                find.Execute(ref oEndOfDoc, ReplaceWith: WriteAllButLastPiece(section, "[54]", text24));

                // The first table of the whole document receives one row per expertise. Its data
                // rows are expected to start at row 4, which must already exist in the template.
                Word.Table table = oDoc.Tables[1];

                // i is the Word row index. Row 4 holds the first expertise, so i - 3 is its
                // 1-based number.
                int i = 4;

                foreach (Expertise exp in act.Expertises)
                {
                    // The ordinal column shows the expertise's position followed by a dot: row 4
                    // shows "1.", row 5 shows "2.", and so on.
                    table.Cell(i, 1).Range.Text = (i - 3).ToString()+ ".";
                    table.Cell(i, 2).Range.Text = exp.Event.PolicyNumber;
                    table.Cell(i, 3).Range.Text = exp.Event.DocNumber;
                    table.Cell(i, 4).Range.Text = exp.Event.datestart;
                    table.Cell(i, 5).Range.Text = exp.Event.dateend;
                    table.Cell(i, 6).Range.Text = exp.Event.Diag;
                    // The amount uses the same "00.00" pattern as the penalty amount, so 7.5 is
                    // written as "07.50".
                    table.Cell(i, 7).Range.Text = exp.Event.fp_tp.ToString("00.00");
                    table.Cell(i, 8).Range.Text = exp.ViolationComment;
                    i = i + 1;
                    // After the increment, i - 4 counts the rows already filled. A row is appended
                    // only while more expertises remain, so no empty row is left after the last
                    // one. With 3 expertises, rows are added after the first and second and none
                    // after the third. Rows.Add with no row argument appends at the bottom of the
                    // table. An empty list fills nothing and leaves row 4 as it is in the
                    // template.
                    if (i - 4 < act.Expertises.Count)
                        table.Rows.Add(System.Type.Missing);

                }
            }
            catch (Exception ex)
            {
                // oDoc is null when the failure happened before the document was added, so only
                // then is the close skipped. Closing with SaveChanges false discards the partly
                // filled document, and Quit ends the Word instance started above.
                if (oDoc != null)
                    oDoc.Close(ref oFalse, ref oMissing, ref oMissing);
                oWord.Quit(ref oMissing, ref oMissing, ref oMissing);

                // Clearing both references leaves this method holding no Word objects once the
                // exception leaves it.
                oDoc = null;
                oWord = null;
                // The caller receives the same exception object after the cleanup.
                throw ex;
            }

            // Shown only on success. Word stays running with the filled document unsaved, and from
            // here on the user controls it.
            oWord.Visible = true;
        }
    }
}
