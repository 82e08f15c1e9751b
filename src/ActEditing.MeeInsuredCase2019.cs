/*
 * Fills a Word document created from the template Templates\Акт_МЭЭ_2019.dot with data from an Act
 * and an Expertise, by replacing bracketed placeholders such as "[0]" or "[53]" in the document's
 * first section, and then shows Word to the user. Long free texts are first cut into 255-character
 * pieces, each sent to its own placeholder. The patient's sex and birth date are read from one of
 * four databases chosen by the act's MTypeId. The amount in [92] comes from an IPenaltyCalculator
 * picked by the act's Year and Month. Word starts before the work inside the try block, so any
 * failure there closes the unsaved document, quits Word and rethrows, while success leaves the
 * filled document open and visible.
 */
using System;
using System.Linq;
using System.Windows;

using System.Data;
using System.Data.Common;


using DbFramework;
using Word = Microsoft.Office.Interop.Word;
using Point = System.Windows.Point;

namespace ActsExpertise
{
    public partial class ActEditing : Window
    {
        /// <summary>
        /// Takes the act being printed and one of its expertises. Both must be non-null, and the
        /// members reached through them (Expert, MedOrg, MedDoc, Director, Event, Sanction) are
        /// dereferenced without checks. Nothing is returned: the result is the visible Word window
        /// holding the new document, which this method neither saves nor closes.
        /// </summary>
        public void мээ_страхового_случая_2019(Act act, Expertise exp)
        {
            // The calculator is chosen by the act's starting Year and Month and is used only for
            // the [92] amount. It is obtained before Word starts, so an exception here, including
            // one from a null act, leaves no Word process behind.
            IPenaltyCalculator pc = PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month);
            // Kept as a local so the catch block can quit this same instance. A new
            // Word.Application starts a separate Word process that stays hidden until Visible is
            // set at the very end.
            Word._Application application;

            //Инициализируем интерфейс Word приложения
            application = new Word.Application();
            // Missing.Value fills the optional COM parameters of Documents.Add, Close and Quit.
            // falseObj is passed as SaveChanges, so a failed document is discarded rather than
            // saved.
            Object missing = System.Reflection.Missing.Value;
            Object falseObj = false;
            // Starts as null so the catch block can tell whether the template was already opened
            // when the failure happened.
            Word._Document document = null;

            // Everything that can fail after Word has started runs inside this block, including
            // the database queries, so any exception reaches the cleanup in the catch below.
            try
            {
                // One variable per conclusion placeholder. Each starts empty, so every placeholder
                // without text of its own is replaced by an empty string.
                String conc1 = "";
                String conc2 = "";
                String conc3 = "";
                String conc4 = "";
                String conc5 = "";
                String conc6 = "";
                String conc7 = "";
                String conc8 = "";
                String conc9 = "";
                String conc10 = "";
                String conc11 = "";
                String conc12 = "";
                String conc13 = "";
                String conc14 = "";
                String conc15 = "";
                String conc16 = "";
                String conc17 = "";
                String conc18 = "";
                String conc19 = "";
                String conc20 = "";
                String conc21 = "";
                String conc22 = "";
                String conc23 = "";
                String conc24 = "";
                // purpose1 and purpose2 carry PurposeExp to [3] and [4] in the same way that the
                // diagnosis pieces carry DopDiag.
                String purpose1 = "";
                String purpose2 = "";

                // extraDiag1 goes to [17], and extraDiag2 goes through WriteAllButLastPiece to
                // [18].
                String extraDiag1 = "";
                String extraDiag2 = "";

                // Word's Find.Execute accepts a replacement text of at most 255 characters. Longer
                // texts are therefore split into 255-character pieces, each going to its own
                // placeholder in the template. For example, an additional diagnosis of 300
                // characters puts characters 0–254 in extraDiag1 and the remaining 45 in extraDiag2. A
                // null or short value leaves extraDiag2 empty, so its placeholder is cleared.
                if (exp.DopDiag != null)
                {
                    // The comparison is strict, so a text of exactly 255 characters is not split
                    // and goes whole into extraDiag1.
                    if (exp.DopDiag.Length > 255)
                    {
                        extraDiag1 = exp.DopDiag.Substring(0, 255);
                        // Substring(255) without a length takes everything that is left, so
                        // extraDiag2 itself has no 255-character cap.
                        extraDiag2 = exp.DopDiag.Substring(255);
                    }
                    else
                    {
                        extraDiag1 = exp.DopDiag;
                    }
                }

                // PurposeExp uses the same split as DopDiag. A null PurposeExp leaves both pieces
                // empty.
                if (act.PurposeExp != null)
                {
                    if (act.PurposeExp.Length > 255)
                    {
                        purpose1 = act.PurposeExp.Substring(0, 255);
                        // purpose2 likewise keeps the whole tail with no cap. It is the value
                        // handed to WriteAllButLastPiece for [4].
                        purpose2 = act.PurposeExp.Substring(255);
                    }
                    else
                    {
                        purpose1 = act.PurposeExp;
                    }
                }

                // The chain below picks its branch by length in steps of 255. A text longer than
                // 255·k characters but not longer than 255·(k+1) fills conc1 through conc(k+1),
                // and every piece except the last is exactly 255 long. For example, 600 characters
                // first passes the test "> 510", so conc1 gets characters 0–254, conc2 gets
                // 255–509 and conc3 gets the last 90. A null Conclusion skips the whole chain,
                // because this braceless if governs it, and leaves all 24 pieces empty.
                if (act.Conclusion != null)
                    if (act.Conclusion.Length > 5865)
                    {
                    // Above 5865 characters (23 × 255), conc24 takes all the rest with no upper
                    // limit. It is the only conclusion piece that can exceed 255 characters, and
                    // it is the one passed through WriteAllButLastPiece for [53].
                    conc1 = act.Conclusion.Substring(0, 255);
                    conc2 = act.Conclusion.Substring(255, 255);
                    conc3 = act.Conclusion.Substring(510, 255);
                    conc4 = act.Conclusion.Substring(765, 255);
                    conc5 = act.Conclusion.Substring(1020, 255);
                    conc6 = act.Conclusion.Substring(1275, 255);
                    conc7 = act.Conclusion.Substring(1530, 255);
                    conc8 = act.Conclusion.Substring(1785, 255);
                    conc9 = act.Conclusion.Substring(2040, 255);
                    conc10 = act.Conclusion.Substring(2295, 255);
                    conc11 = act.Conclusion.Substring(2550, 255);
                    conc12 = act.Conclusion.Substring(2805, 255);
                    conc13 = act.Conclusion.Substring(3060, 255);
                    conc14 = act.Conclusion.Substring(3315, 255);
                    conc15 = act.Conclusion.Substring(3570, 255);
                    conc16 = act.Conclusion.Substring(3825, 255);
                    conc17 = act.Conclusion.Substring(4080, 255);
                    conc18 = act.Conclusion.Substring(4335, 255);
                    conc19 = act.Conclusion.Substring(4590, 255);
                    conc20 = act.Conclusion.Substring(4845, 255);
                    conc21 = act.Conclusion.Substring(5100, 255);
                    conc22 = act.Conclusion.Substring(5355, 255);
                    conc23 = act.Conclusion.Substring(5610, 255);
                    conc24 = act.Conclusion.Substring(5865);

                    }
                    else if (act.Conclusion.Length > 5610)
                    {
                        // A text of exactly 5865 characters lands here rather than in the branch
                        // above. conc23 = Substring(5610) is then exactly 255 long, so no piece in
                        // this branch exceeds the limit.
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060, 255);
                        conc14 = act.Conclusion.Substring(3315, 255);
                        conc15 = act.Conclusion.Substring(3570, 255);
                        conc16 = act.Conclusion.Substring(3825, 255);
                        conc17 = act.Conclusion.Substring(4080, 255);
                        conc18 = act.Conclusion.Substring(4335, 255);
                        conc19 = act.Conclusion.Substring(4590, 255);
                        conc20 = act.Conclusion.Substring(4845, 255);
                        conc21 = act.Conclusion.Substring(5100, 255);
                        conc22 = act.Conclusion.Substring(5355, 255);
                        conc23 = act.Conclusion.Substring(5610);
                    }
                    else if (act.Conclusion.Length > 5355)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060, 255);
                        conc14 = act.Conclusion.Substring(3315, 255);
                        conc15 = act.Conclusion.Substring(3570, 255);
                        conc16 = act.Conclusion.Substring(3825, 255);
                        conc17 = act.Conclusion.Substring(4080, 255);
                        conc18 = act.Conclusion.Substring(4335, 255);
                        conc19 = act.Conclusion.Substring(4590, 255);
                        conc20 = act.Conclusion.Substring(4845, 255);
                        conc21 = act.Conclusion.Substring(5100, 255);
                        conc22 = act.Conclusion.Substring(5355);
                    }
                    else if (act.Conclusion.Length > 5100)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060, 255);
                        conc14 = act.Conclusion.Substring(3315, 255);
                        conc15 = act.Conclusion.Substring(3570, 255);
                        conc16 = act.Conclusion.Substring(3825, 255);
                        conc17 = act.Conclusion.Substring(4080, 255);
                        conc18 = act.Conclusion.Substring(4335, 255);
                        conc19 = act.Conclusion.Substring(4590, 255);
                        conc20 = act.Conclusion.Substring(4845, 255);
                        conc21 = act.Conclusion.Substring(5100);
                    }
                    else if (act.Conclusion.Length > 4845)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060, 255);
                        conc14 = act.Conclusion.Substring(3315, 255);
                        conc15 = act.Conclusion.Substring(3570, 255);
                        conc16 = act.Conclusion.Substring(3825, 255);
                        conc17 = act.Conclusion.Substring(4080, 255);
                        conc18 = act.Conclusion.Substring(4335, 255);
                        conc19 = act.Conclusion.Substring(4590, 255);
                        conc20 = act.Conclusion.Substring(4845);
                    }
                    else if (act.Conclusion.Length > 4590)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060, 255);
                        conc14 = act.Conclusion.Substring(3315, 255);
                        conc15 = act.Conclusion.Substring(3570, 255);
                        conc16 = act.Conclusion.Substring(3825, 255);
                        conc17 = act.Conclusion.Substring(4080, 255);
                        conc18 = act.Conclusion.Substring(4335, 255);
                        conc19 = act.Conclusion.Substring(4590);
                    }
                    else if (act.Conclusion.Length > 4335)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060, 255);
                        conc14 = act.Conclusion.Substring(3315, 255);
                        conc15 = act.Conclusion.Substring(3570, 255);
                        conc16 = act.Conclusion.Substring(3825, 255);
                        conc17 = act.Conclusion.Substring(4080, 255);
                        conc18 = act.Conclusion.Substring(4335);
                    }
                    else if (act.Conclusion.Length > 4080)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060, 255);
                        conc14 = act.Conclusion.Substring(3315, 255);
                        conc15 = act.Conclusion.Substring(3570, 255);
                        conc16 = act.Conclusion.Substring(3825, 255);
                        conc17 = act.Conclusion.Substring(4080);
                    }
                    else if (act.Conclusion.Length > 3825)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060, 255);
                        conc14 = act.Conclusion.Substring(3315, 255);
                        conc15 = act.Conclusion.Substring(3570, 255);
                        conc16 = act.Conclusion.Substring(3825);
                    }
                    else if (act.Conclusion.Length > 3570)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060, 255);
                        conc14 = act.Conclusion.Substring(3315, 255);
                        conc15 = act.Conclusion.Substring(3570);
                    }
                    else if (act.Conclusion.Length > 3315)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060, 255);
                        conc14 = act.Conclusion.Substring(3315);
                    }
                    else if (act.Conclusion.Length > 3060)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805, 255);
                        conc13 = act.Conclusion.Substring(3060);
                    }
                    else if (act.Conclusion.Length > 2805)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550, 255);
                        conc12 = act.Conclusion.Substring(2805);
                    }
                    else if (act.Conclusion.Length > 2550)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295, 255);
                        conc11 = act.Conclusion.Substring(2550);
                    }
                    else if (act.Conclusion.Length > 2295)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040, 255);
                        conc10 = act.Conclusion.Substring(2295);
                    }
                    else if (act.Conclusion.Length > 2040)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785, 255);
                        conc9 = act.Conclusion.Substring(2040);
                    }
                    else if (act.Conclusion.Length > 1785)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530, 255);
                        conc8 = act.Conclusion.Substring(1785);
                    }
                    else if (act.Conclusion.Length > 1530)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275, 255);
                        conc7 = act.Conclusion.Substring(1530);
                    }
                    else if (act.Conclusion.Length > 1275)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020, 255);
                        conc6 = act.Conclusion.Substring(1275);
                    }
                    else if (act.Conclusion.Length > 1020)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765, 255);
                        conc5 = act.Conclusion.Substring(1020);
                    }
                    else if (act.Conclusion.Length > 765)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510, 255);
                        conc4 = act.Conclusion.Substring(765);
                    }
                    else if (act.Conclusion.Length > 510)
                    {
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255, 255);
                        conc3 = act.Conclusion.Substring(510);
                    }
                    else if (act.Conclusion.Length > 255)
                    {
                        // This branch covers 256 to 510 characters. For example, 300 gives conc1
                        // the first 255 and conc2 the remaining 45, and exactly 510 gives two full
                        // pieces.
                        conc1 = act.Conclusion.Substring(0, 255);
                        conc2 = act.Conclusion.Substring(255);
                    }
                    else
                    {
                        // Up to 255 characters, including an empty string, the conclusion goes
                        // whole into conc1 and the other 23 pieces stay empty.
                        conc1 = act.Conclusion;
                    }

                // This is the length of the treatment event, used for [21]. dn.Days counts whole
                // days only, so any time-of-day difference below a full day is dropped.
                TimeSpan dn = exp.Event.EndDate - exp.Event.StartDate;

                #region Замена закладок МЭЭИф19
                // The template path is built from the process's current directory, not from the
                // program's folder, so the Templates folder must sit in the working directory at
                // the time this runs.
                object Templat = System.Environment.CurrentDirectory + @"\Templates\Акт_МЭЭ_2019.dot"; //Путь до шаблона документа
                // Documents.Add with a template path creates a new untitled document based on the
                // .dot file, so the template file itself is not changed by the replacements.
                document = application.Documents.Add(ref Templat, ref missing, ref missing, ref missing);//Добавляем шаблон документа

                // Only the range of the first section is searched. Each call below reads sec.Range
                // again, so every search covers the whole section rather than starting where the
                // previous match ended.
                Word.Section sec = document.Sections[1];
                // Placeholders include their closing bracket, so the search for "[1]" does not
                // touch "[10]" through "[19]", and "[10]" does not touch "[101]" to "[106]".
                sec.Range.Find.Execute(FindText: "[0]", ReplaceWith: act.ActNumber);
                // The month name comes from the current culture. This date, unlike the later ones,
                // has no dot after "г".
                sec.Range.Find.Execute(FindText: "[1]", ReplaceWith: act.DateStarts.ToString("«dd» MMMM yyyyг"));
                // ExpTypeId 0 prints "плановая", and every other value prints "целевая".
                sec.Range.Find.Execute(FindText: "[2]", ReplaceWith: (act.ExpTypeId == 0) ? "плановая" : "целевая");
                sec.Range.Find.Execute(FindText: "[3]", ReplaceWith: purpose1);
                // C# evaluates the arguments first, so WriteAllButLastPiece runs on the section
                // with "[4]" and purpose2 before this Find executes. Its return value is what
                // replaces the placeholder.
                sec.Range.Find.Execute(FindText: "[4]", ReplaceWith: WriteAllButLastPiece(sec, "[4]", purpose2));
                sec.Range.Find.Execute(FindText: "[5]", ReplaceWith: act.Expert.FullName);
                sec.Range.Find.Execute(FindText: "[6]", ReplaceWith: act.OwnerName);
                sec.Range.Find.Execute(FindText: "[7]", ReplaceWith: act.MedOrg.Name);
                sec.Range.Find.Execute(FindText: "[8]", ReplaceWith: act.MTypeString);
                sec.Range.Find.Execute(FindText: "[9]", ReplaceWith: act.MedDoc.MedDocName);
                // A null ReportNumber clears both [10] and [11]. Otherwise [10] gets "№" followed
                // by the number.
                sec.Range.Find.Execute(FindText: "[10]", ReplaceWith: act.ReportNumber == null ? "" : "№" + act.ReportNumber);
                // The report date is formatted by Convert.ToString with the culture's default
                // format, not with the «dd» MMMM pattern used for the other dates.
                sec.Range.Find.Execute(FindText: "[11]", ReplaceWith: act.ReportNumber == null ? "" : "От " + Convert.ToString(act.ActReportsDate));
                sec.Range.Find.Execute(FindText: "[12]", ReplaceWith: exp.Event.PolicyNumber);
                sec.Range.Find.Execute(FindText: "[13]", ReplaceWith: exp.Event.DocNumber);

                ConfigFile cf = new ConfigFile();
                cf.Open("config.xml");
                // kv holds the sex letter written to [14] in the two branches that map the stored
                // value to a letter.
                String kv = "";

                // All six workers are opened before the care type is known, and the nested using
                // blocks dispose of them in reverse order when the switch ends or throws. The
                // switch uses worker for type 3, worker1 for types 1, 11, 12 and 22 to 24, worker2
                // for type 4, and worker3 for types 30, 300 to 304 and 307.
                using (DbWorker worker = new DbWorker(PolDb.Current))
                {
                    using (DbWorker worker1 = new DbWorker(StacDb.Current))
                    {
                        using (DbWorker worker2 = new DbWorker(AmbDbEx.Current))
                        {
                            using (DbWorker worker3 = new DbWorker(DispDb.Current))
                            {
                                using (DbWorker worker4 = new DbWorker(ActsDb.Current))
                                {
                                    using (DbWorker worker5 = new DbWorker(ActsDb.Current))
                                    {
                                        int MTypeId = act.MTypeId;
                                        // An MTypeId not listed below matches no case, so [14] and
                                        // [15] stay in the document as placeholder text.
                                        switch (MTypeId)
                                        {
                                            case 4:
                                                DbCommand cmd1 = worker2.CreateCommand();
                                                // Sex and birth date come from the outpatient
                                                // database, keyed by exp.ForeignId. The stored sex
                                                // value 1 is written as "М", "?" as "?" and anything
                                                // else as "Ж".
                                                cmd1.CommandText = "SELECT coalesce(p.IsMale,'?'),coalesce(p.birthDate,'?') " +
                                        "FROM cases c   " +
                                        "inner JOIN PersonalData p on p.Id = c.PatientId " +
                                        "where c.id=@id ";
                                                // The case id is bound as a parameter named @id
                                                // instead of being pasted into the SQL text.
                                                DbParameter idParam1 = cmd1.CreateParameter();
                                                idParam1.ParameterName = "@id";
                                                idParam1.Value = exp.ForeignId;
                                                cmd1.Parameters.Add(idParam1);
                                                // Only the first row is read. A missing row writes
                                                // "?" to both [14] and [15].
                                                DbDataReader table = cmd1.ExecuteReader();
                                                if (table.Read())
                                                {
                                                    kv = "";
                                                    // coalesce turns a null column into '?', and that
                                                    // value is checked before any numeric conversion, so
                                                    // Convert.ToInt32 is never given the "?".
                                                    if (Convert.ToString(table[0]) == "?")
                                                    {
                                                        kv = "?";
                                                    }
                                                    else if (Convert.ToInt32(table[0]) == 1)
                                                    {
                                                        kv = "М";
                                                    }
                                                    else
                                                    {
                                                        kv = "Ж";
                                                    }
                                                    sec.Range.Find.Execute(FindText: "[14]", ReplaceWith: kv);
                                                    // A null birth date prints "?". Any other value is
                                                    // converted to DateTime and written in the same
                                                    // dotted date pattern as the other dates.
                                                    sec.Range.Find.Execute(FindText: "[15]", ReplaceWith: Convert.ToString(table[1]) == "?" ? "?" : Convert.ToDateTime(table[1]).ToString("«dd» MMMM yyyyг."));
                                                }
                                                else
                                                {
                                                    sec.Range.Find.Execute(FindText: "[14]", ReplaceWith: "?");
                                                    sec.Range.Find.Execute(FindText: "[15]", ReplaceWith: "?");
                                                }
                                                break;
                                            case 1:
                                            case 11:
                                            case 12:
                                            case 22:
                                            case 23:
                                            case 24:
                                                DbCommand cmd2 = worker1.CreateCommand();
                                                // For inpatient care types the patient row is looked
                                                // up by illness id. Unless it is "?", the sex column
                                                // is read with GetInt32, so it must hold an integer.
                                                cmd2.CommandText = "SELECT coalesce(s.pol,'?'),coalesce(s.dr,'?') " +
                                        "from stacion s where s.id_ill=@id ";
                                                DbParameter idParam2 = cmd2.CreateParameter();
                                                idParam2.ParameterName = "@id";
                                                idParam2.Value = exp.ForeignId;
                                                cmd2.Parameters.Add(idParam2);
                                                // As for type 4, a missing row writes "?" to both
                                                // placeholders, and only the first row is used.
                                                DbDataReader table2 = cmd2.ExecuteReader();
                                                if (table2.Read())
                                                {
                                                    kv = "";
                                                    if (Convert.ToString(table2[0]) == "?")
                                                    {
                                                        kv = "?";
                                                    }
                                                    else if (table2.GetInt32(0) == 1)
                                                    {
                                                        kv = "М";
                                                    }
                                                    else
                                                    {
                                                        kv = "Ж";
                                                    }
                                                    sec.Range.Find.Execute(FindText: "[14]", ReplaceWith: kv);
                                                    // Same birth-date rule as the type 4 branch: "?"
                                                    // stays "?", and any other value must convert to
                                                    // DateTime.
                                                    sec.Range.Find.Execute(FindText: "[15]", ReplaceWith: Convert.ToString(table2[1]) == "?" ? "?" : Convert.ToDateTime(table2[1]).ToString("«dd» MMMM yyyyг."));
                                                }
                                                else
                                                {
                                                    sec.Range.Find.Execute(FindText: "[14]", ReplaceWith: "?");
                                                    sec.Range.Find.Execute(FindText: "[15]", ReplaceWith: "?");
                                                }
                                                break;
                                            case 3:
                                                // Type 3 reads s.w from stattalon and writes it to
                                                // [14] as text, without the М/Ж mapping used by the
                                                // branches above.
                                                DbCommand cmd3 = worker.CreateCommand();
                                                cmd3.CommandText = "SELECT coalesce(s.w,'?'),coalesce(s.dr,'?') " +
                                        "from stattalon s where s.id_stattalon=@id ";
                                                DbParameter idParam3 = cmd3.CreateParameter();
                                                idParam3.ParameterName = "@id";
                                                idParam3.Value = exp.ForeignId;
                                                cmd3.Parameters.Add(idParam3);
                                                DbDataReader table3 = cmd3.ExecuteReader();
                                                // This branch has no else, so when no row matches,
                                                // [14] and [15] are left unreplaced in the document.
                                                if (table3.Read())
                                                {
                                                    sec.Range.Find.Execute(FindText: "[14]", ReplaceWith: Convert.ToString(table3[0]));
                                                    sec.Range.Find.Execute(FindText: "[15]", ReplaceWith: Convert.ToString(table3[1]) == "?" ? "?" : Convert.ToDateTime(table3[1]).ToString("«dd» MMMM yyyyг."));
                                                }
                                                break;
                                            case 30:
                                            case 300:
                                            case 301:
                                            case 302:
                                            case 303:
                                            case 304:
                                            case 307:
                                                // These types read karta. Both values go in through
                                                // Convert.ToString, so the birth date keeps its
                                                // default string form instead of the «dd» MMMM
                                                // pattern, and a null value prints "?".
                                                DbCommand cmd4 = worker3.CreateCommand();
                                                cmd4.CommandText = "SELECT coalesce(k.w,'?'),coalesce(k.dr,'?') " +
                                        "from karta k where k.idk=@id ";
                                                DbParameter idParam4 = cmd4.CreateParameter();
                                                idParam4.ParameterName = "@id";
                                                idParam4.Value = exp.ForeignId;
                                                cmd4.Parameters.Add(idParam4);
                                                DbDataReader table4 = cmd4.ExecuteReader();
                                                if (table4.Read())
                                                {
                                                    sec.Range.Find.Execute(FindText: "[14]", ReplaceWith: Convert.ToString(table4[0]));
                                                    sec.Range.Find.Execute(FindText: "[15]", ReplaceWith: Convert.ToString(table4[1]));
                                                }
                                                else
                                                {
                                                    sec.Range.Find.Execute(FindText: "[14]", ReplaceWith: "?");
                                                    sec.Range.Find.Execute(FindText: "[15]", ReplaceWith: "?");
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // [16] is the main diagnosis, and the additional diagnosis pieces prepared earlier
                // follow in [17] and [18].
                sec.Range.Find.Execute(FindText: "[16]", ReplaceWith: exp.Event.Diag);
                sec.Range.Find.Execute(FindText: "[17]", ReplaceWith: extraDiag1);
                sec.Range.Find.Execute(FindText: "[18]", ReplaceWith: WriteAllButLastPiece(sec, "[18]", extraDiag2));
                // [19] shows the event period as "с <start> по <end>", with both dates in the
                // dotted pattern.
                sec.Range.Find.Execute(FindText: "[19]", ReplaceWith: string.Format("с {0} по {1}", exp.Event.StartDate.ToString("«dd» MMMM yyyyг."), exp.Event.EndDate.ToString("«dd» MMMM yyyyг.")));
                sec.Range.Find.Execute(FindText: "[20]", ReplaceWith: exp.Event.fp_tp);
                // Both end days are counted. An event that starts on the 1st and ends on the 10th
                // gives dn.Days = 9 and prints "10 дн.", and a same-day event prints "1 дн.".
                sec.Range.Find.Execute(FindText: "[21]", ReplaceWith: Convert.ToString(dn.Days + 1) + " дн.");

                sec.Range.Find.Execute(FindText: "[22]", ReplaceWith: exp.Doctor);
                sec.Range.Find.Execute(FindText: "[101]", ReplaceWith: act.DateStartExp.ToString("«dd» MMMM yyyyг."));
                sec.Range.Find.Execute(FindText: "[102]", ReplaceWith: act.DateEndExp.ToString("«dd» MMMM yyyyг."));
                // [91] is exp.nfp_tp followed by " руб. по коду " and the sanction code.
                sec.Range.Find.Execute(FindText: "[91]", ReplaceWith: exp.nfp_tp + " руб. по коду " + exp.Sanction.Code);
                // The amount is the calculator's result scaled by exp.fine percent. For example,
                // 10000 with fine 30 gives 3000, printed "3000.00 руб. по коду " plus the code. A
                // zero result leaves out the code and prints "00.00 руб.", because the "00.00"
                // format pads to two integer digits. CalculatePenalty is called again for each
                // use.
                if ((((pc.CalculatePenalty(act) * exp.fine) / 100) != 0))
                {
                    sec.Range.Find.Execute(FindText: "[92]", ReplaceWith: ((pc.CalculatePenalty(act) * exp.fine) / 100).ToString("00.00") + " руб. по коду " + exp.Sanction.Code);
                }
                else
                {
                    sec.Range.Find.Execute(FindText: "[92]", ReplaceWith: ((pc.CalculatePenalty(act) * exp.fine) / 100).ToString("00.00") + " руб.");
                }
                // [93] is fp_tp minus nfp_tp. For example, 12000 − 3000 prints "9000.00", and the
                // decimal separator follows the current culture.
                sec.Range.Find.Execute(FindText: "[93]", ReplaceWith: (exp.Event.fp_tp - exp.nfp_tp).ToString("00.00"));
                // [103] is the last day of the end month: DaysInMonth gives 28 for month 2 of a
                // non-leap year and 30 for month 4. A year or month out of range throws here, and
                // the catch below then shuts Word down.
                sec.Range.Find.Execute(FindText: "[103]", ReplaceWith: new DateTime((int)act.YearEnd, (int)act.MonthEnd, DateTime.DaysInMonth((int)act.YearEnd, (int)act.MonthEnd)).ToString("«dd» MMMM yyyyг."));
                // [104] runs from the first day of the start month (Year, Month) to the same last
                // day of the end month that [103] uses.
                sec.Range.Find.Execute(FindText: "[104]", ReplaceWith: "с " + new DateTime((int)act.Year, (int)act.Month, 1).ToString("«dd» MMMM yyyyг.") + " по " + new DateTime((int)act.YearEnd, (int)act.MonthEnd, DateTime.DaysInMonth((int)act.YearEnd, (int)act.MonthEnd)).ToString("«dd» MMMM yyyyг."));
                sec.Range.Find.Execute(FindText: "[106]", ReplaceWith: act.Director.FullName);
                sec.Range.Find.Execute(FindText: "[105]", ReplaceWith: act.Expert.FullName);
                // Each replacement here receives at most 255 characters, which the split above
                // guarantees for conc1 to conc23. conc9 continues at [38], directly after conc8 in
                // [30].
                sec.Range.Find.Execute(FindText: "[23]", ReplaceWith: conc1);
                sec.Range.Find.Execute(FindText: "[24]", ReplaceWith: conc2);
                sec.Range.Find.Execute(FindText: "[25]", ReplaceWith: conc3);
                sec.Range.Find.Execute(FindText: "[26]", ReplaceWith: conc4);
                sec.Range.Find.Execute(FindText: "[27]", ReplaceWith: conc5);
                sec.Range.Find.Execute(FindText: "[28]", ReplaceWith: conc6);
                sec.Range.Find.Execute(FindText: "[29]", ReplaceWith: conc7);
                sec.Range.Find.Execute(FindText: "[30]", ReplaceWith: conc8);
                sec.Range.Find.Execute(FindText: "[38]", ReplaceWith: conc9);
                sec.Range.Find.Execute(FindText: "[39]", ReplaceWith: conc10);
                sec.Range.Find.Execute(FindText: "[40]", ReplaceWith: conc11);
                sec.Range.Find.Execute(FindText: "[41]", ReplaceWith: conc12);
                sec.Range.Find.Execute(FindText: "[42]", ReplaceWith: conc13);
                sec.Range.Find.Execute(FindText: "[43]", ReplaceWith: conc14);
                sec.Range.Find.Execute(FindText: "[44]", ReplaceWith: conc15);
                sec.Range.Find.Execute(FindText: "[45]", ReplaceWith: conc16);
                sec.Range.Find.Execute(FindText: "[46]", ReplaceWith: conc17);
                sec.Range.Find.Execute(FindText: "[47]", ReplaceWith: conc18);
                sec.Range.Find.Execute(FindText: "[48]", ReplaceWith: conc19);
                sec.Range.Find.Execute(FindText: "[49]", ReplaceWith: conc20);
                sec.Range.Find.Execute(FindText: "[50]", ReplaceWith: conc21);
                sec.Range.Find.Execute(FindText: "[51]", ReplaceWith: conc22);
                sec.Range.Find.Execute(FindText: "[52]", ReplaceWith: conc23);
                // conc24 is the only conclusion piece without a length cap. Like purpose2 and
                // extraDiag2, it goes through WriteAllButLastPiece, and it is empty when the
                // conclusion has 5865 characters or fewer.
                sec.Range.Find.Execute(FindText: "[53]", ReplaceWith: WriteAllButLastPiece(sec, "[53]", conc24));
                #endregion
            }
            catch (Exception ex)
            {
                // The document is closed only if Documents.Add had succeeded. falseObj discards
                // the partly filled act without saving it.
                if (document != null)
                    document.Close(ref falseObj, ref missing, ref missing);
                // Quits the hidden Word instance started above, so no invisible Word process stays
                // open after a failure.
                application.Quit(ref missing, ref missing, ref missing);
                document = null;
                application = null;
                // The exception is passed on to the caller once Word has been shut down.
                throw ex;
            }
            // This line is reached only when every replacement succeeded. Word becomes visible
            // with the new document open and unsaved, and saving or closing it is left to the
            // user.
            application.Visible = true;
        }
    }
}
