/*
 * Fills a new Word document, created from a template file, with one act's data and two tables of
 * its expertises, then shows Word to the user. A penalty calculator chosen from the act's start
 * year and month feeds both a summary amount and a per-row column. Long texts are first cut into
 * 255-character pieces, and each bracketed placeholder in the first section is then replaced by
 * its own Find.Execute call. Table 1 gets a row per expertise, and table 2 gets a row per
 * expertise that has a violation comment. Any exception closes the document unsaved, quits Word
 * and is thrown again.
 */
using System;
using System.Data.SqlTypes;
using System.Linq;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для ActEditing.xaml
    /// </summary>
    public partial class ActEditing
    {
        /// <summary>
        /// Needs a non-null act whose Expert, MedOrg, Reason, MedDoc, Director and Expertises are
        /// set, and every expertise needs an Event; Sanction is read only for SanctionId 2 and
        /// above. A null among these, a month outside 1–12 or a template path that does not exist
        /// raises an exception inside the try block. Word is then shut down before the exception
        /// reaches the caller. Nothing is returned and nothing is saved: the result is the open
        /// Word window.
        /// </summary>
        public void мээ_сводный(Act act)
        {
            // Only the act's start Year and Month choose the calculator; YearEnd and MonthEnd play
            // no part in the choice. The call comes before Word is created, so if it throws, no
            // Word instance has been started yet. The same calculator serves the summary amount
            // for [15] and column 9 of every row in table 1.
            IPenaltyCalculator calculator = PenaltyCalculator.GetPenaltyCalculator(act.Year,act.Month);

            // Starts a new Word instance through COM interop. It is created outside the try block,
            // but the catch block quits it on any later failure. On success it keeps running and
            // is made visible at the end, and the user takes over from there.
            Microsoft.Office.Interop.Word._Application oWord_сводный = new Microsoft.Office.Interop.Word.Application();
            // Stays null until Documents.Add succeeds. The catch block tests it, so a failure
            // while creating the document skips Close and only quits Word.
            Microsoft.Office.Interop.Word._Document oDoc_сводный = null;

            // Missing.Value is passed for every optional COM parameter that the code does not set,
            // so Word applies its own default for each one. It is passed by ref wherever the
            // interop signature asks for ref.
            object missingObj_сводный = System.Reflection.Missing.Value;
            // Boxed false is used only as the SaveChanges argument of Close in the catch block, so
            // a document whose filling failed is discarded without being saved.
            object falseObj_сводный = false;

            // Everything that touches the document sits inside this block, so any failure reaches
            // the cleanup in catch: an unreadable template, a null property of the act or a table
            // without the expected rows.
            try
            {
                // The path is resolved against the process's current working directory, not the
                // executable's folder. The Templates folder must therefore sit under whatever
                // directory is current when this runs; otherwise Documents.Add throws and the
                // catch block quits Word.
                object templatePathObj_сводный = System.Environment.CurrentDirectory + @"\Templates\Приложение4.dot";
                // Documents.Add with a template path creates a new, untitled document based on the
                // .dot file. The template itself is never changed, so every run starts again from
                // its untouched placeholders.
                oDoc_сводный = oWord_сводный.Documents.Add(ref templatePathObj_сводный, ref missingObj_сводный, ref missingObj_сводный, ref missingObj_сводный);
                // Word collections are 1-based, so Sections[1] is the first section. All
                // placeholder searches run over this section's range only, so tokens in headers,
                // footers or later sections are not reached by them.
                Microsoft.Office.Interop.Word.Section oSection_сводный= oDoc_сводный.Sections[1];

                // Word's Find.Execute does not accept a replacement string longer than 255
                // characters, and that limit sets the size of each piece. These twenty-three
                // pieces of the conclusion go to [21]–[28] and then [31]–[45] in order. They start
                // empty so that every piece the conclusion does not reach still passes an empty
                // string as replacement text for its token.
                string stroka0 = "";
                string stroka1 = "";
                string stroka2 = "";
                string stroka3 = "";
                string stroka4 = "";
                string stroka5 = "";
                string stroka6 = "";
                string stroka7 = "";
                string stroka8 = "";
                string stroka9 = "";
                string stroka10 = "";
                string stroka11 = "";
                string stroka12 = "";
                string stroka13 = "";
                string stroka14 = "";
                string stroka15 = "";
                string stroka16 = "";
                string stroka17 = "";
                string stroka18 = "";
                string stroka19 = "";
                string stroka20 = "";
                string stroka21 = "";
                string stroka22 = "";

                // purpose1 gets the first 255 characters of PurposeExp for [16] and purpose2 gets
                // everything after them for [30]. Example: 300 characters split into 255 and 45.
                string purpose1 = "";string purpose2 = "";
                // This is the 24th piece: whatever lies past character 5865 of the conclusion,
                // with no length cap. It is not passed straight to Find.Execute but goes through
                // WriteAllButLastPiece for placeholder [46].
                string stroka23 = "";

                // A null PurposeExp leaves purpose1 and purpose2 empty, so [16] and [30] receive
                // empty text.
                if (act.PurposeExp != null)
                {
                    // Strict test: a purpose of exactly 255 characters stays whole in purpose1 and
                    // purpose2 remains empty.
                    if (act.PurposeExp.Length > 255)
                    {
                        // The length test above guarantees more than 255 characters, so this
                        // Substring cannot run past the end of the string.
                        purpose1 = act.PurposeExp.Substring(0, 255);
                        // The rest from index 255 on has no length cap: 300 characters leave 45
                        // here, and 256 characters leave one.
                        purpose2 = act.PurposeExp.Substring(255);
                    }
                    else { purpose1 = act.PurposeExp; }
                }
                // A null Conclusion leaves all twenty-four pieces empty. Otherwise exactly one
                // branch below runs, chosen by length. The branch for lengths above N × 255 fills
                // N full pieces and puts the rest in the next piece, and in every branch except
                // the first that rest is 1 to 255 characters. Each branch's threshold equals the
                // end of its last full piece, so no Substring call can run past the end of the
                // string.
                if (act.Conclusion != null)
                {
                    // 5865 is 23 × 255, the combined capacity of stroka0–stroka22. Only text
                    // longer than that leaves a tail, and the tail goes to stroka23 for placeholder
                    // [46]. Each following branch lowers the threshold by one 255 step and fills
                    // one piece fewer.
                    if (act.Conclusion.Length > 5865)
                    {
                        // Worked case: a conclusion of 6000 characters takes this branch. It fills
                        // stroka0–stroka22 with 255 characters each, and stroka23 gets the
                        // remaining 6000 − 5865 = 135 characters.
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10= act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315, 255);
                        stroka14 = act.Conclusion.Substring(3570, 255);
                        stroka15 = act.Conclusion.Substring(3825, 255);
                        stroka16 = act.Conclusion.Substring(4080, 255);
                        stroka17 = act.Conclusion.Substring(4335, 255);
                        stroka18 = act.Conclusion.Substring(4590, 255);
                        stroka19 = act.Conclusion.Substring(4845, 255);
                        stroka20 = act.Conclusion.Substring(5100, 255);
                        stroka21 = act.Conclusion.Substring(5355, 255);
                        stroka22 = act.Conclusion.Substring(5610, 255);
                        // Substring with only a start index takes everything to the end, so this
                        // last piece alone can be longer than 255 characters.
                        stroka23 = act.Conclusion.Substring(5865);
                    }
                    else if (act.Conclusion.Length > 5610)
                    {
                        // This branch covers lengths 5611 to 5865. Example: 5700 characters give
                        // 22 full pieces and stroka22 = 5700 − 5610 = 90 characters. stroka23
                        // stays empty, so [46] gets nothing extra.
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315, 255);
                        stroka14 = act.Conclusion.Substring(3570, 255);
                        stroka15 = act.Conclusion.Substring(3825, 255);
                        stroka16 = act.Conclusion.Substring(4080, 255);
                        stroka17 = act.Conclusion.Substring(4335, 255);
                        stroka18 = act.Conclusion.Substring(4590, 255);
                        stroka19 = act.Conclusion.Substring(4845, 255);
                        stroka20 = act.Conclusion.Substring(5100, 255);
                        stroka21 = act.Conclusion.Substring(5355, 255);
                        // This tail holds at most 255 characters, because lengths above 5865 were
                        // taken by the first branch, so it still fits a single Find.Execute
                        // replacement.
                        stroka22 = act.Conclusion.Substring(5610);
                    }
                    else if (act.Conclusion.Length > 5355)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315, 255);
                        stroka14 = act.Conclusion.Substring(3570, 255);
                        stroka15 = act.Conclusion.Substring(3825, 255);
                        stroka16 = act.Conclusion.Substring(4080, 255);
                        stroka17 = act.Conclusion.Substring(4335, 255);
                        stroka18 = act.Conclusion.Substring(4590, 255);
                        stroka19 = act.Conclusion.Substring(4845, 255);
                        stroka20 = act.Conclusion.Substring(5100, 255);
                        stroka21 = act.Conclusion.Substring(5355);
                    }
                    else if (act.Conclusion.Length > 5100)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315, 255);
                        stroka14 = act.Conclusion.Substring(3570, 255);
                        stroka15 = act.Conclusion.Substring(3825, 255);
                        stroka16 = act.Conclusion.Substring(4080, 255);
                        stroka17 = act.Conclusion.Substring(4335, 255);
                        stroka18 = act.Conclusion.Substring(4590, 255);
                        stroka19 = act.Conclusion.Substring(4845, 255);
                        stroka20 = act.Conclusion.Substring(5100);
                    }
                    else if (act.Conclusion.Length > 4845)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315, 255);
                        stroka14 = act.Conclusion.Substring(3570, 255);
                        stroka15 = act.Conclusion.Substring(3825, 255);
                        stroka16 = act.Conclusion.Substring(4080, 255);
                        stroka17 = act.Conclusion.Substring(4335, 255);
                        stroka18 = act.Conclusion.Substring(4590, 255);
                        stroka19 = act.Conclusion.Substring(4845);
                    }
                    else if (act.Conclusion.Length > 4590)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315, 255);
                        stroka14 = act.Conclusion.Substring(3570, 255);
                        stroka15 = act.Conclusion.Substring(3825, 255);
                        stroka16 = act.Conclusion.Substring(4080, 255);
                        stroka17 = act.Conclusion.Substring(4335, 255);
                        stroka18 = act.Conclusion.Substring(4590);
                    }
                    else if (act.Conclusion.Length > 4335)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315, 255);
                        stroka14 = act.Conclusion.Substring(3570, 255);
                        stroka15 = act.Conclusion.Substring(3825, 255);
                        stroka16 = act.Conclusion.Substring(4080, 255);
                        stroka17 = act.Conclusion.Substring(4335);
                    }
                    else if (act.Conclusion.Length > 4080)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315, 255);
                        stroka14 = act.Conclusion.Substring(3570, 255);
                        stroka15 = act.Conclusion.Substring(3825, 255);
                        stroka16 = act.Conclusion.Substring(4080);
                    }
                    else if (act.Conclusion.Length > 3825)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315, 255);
                        stroka14 = act.Conclusion.Substring(3570, 255);
                        // Worked case for this branch, lengths 3826–4080: a 4000-character
                        // conclusion fills stroka0–stroka14 with 255 characters each and stroka15
                        // with 4000 − 3825 = 175 characters. The pieces from stroka16 on stay
                        // empty.
                        stroka15 = act.Conclusion.Substring(3825);
                    }
                    else if (act.Conclusion.Length > 3570)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315, 255);
                        stroka14 = act.Conclusion.Substring(3570);
                    }
                    else if (act.Conclusion.Length > 3315)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060, 255);
                        stroka13 = act.Conclusion.Substring(3315);
                    }
                    else if (act.Conclusion.Length > 3060)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805, 255);
                        stroka12 = act.Conclusion.Substring(3060);
                    }
                    else if (act.Conclusion.Length > 2805)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550, 255);
                        stroka11 = act.Conclusion.Substring(2805);
                    }
                    else if (act.Conclusion.Length > 2550)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295, 255);
                        stroka10 = act.Conclusion.Substring(2550);
                    }
                    else if (act.Conclusion.Length > 2295)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040, 255);
                        stroka9 = act.Conclusion.Substring(2295);
                    }
                    else if (act.Conclusion.Length > 2040)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785, 255);
                        stroka8 = act.Conclusion.Substring(2040);
                    }
                    else if (act.Conclusion.Length > 1785)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530, 255);
                        stroka7 = act.Conclusion.Substring(1785);
                    }
                    else if (act.Conclusion.Length > 1530)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275, 255);
                        stroka6 = act.Conclusion.Substring(1530);
                    }
                    else if (act.Conclusion.Length > 1275)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020, 255);
                        stroka5 = act.Conclusion.Substring(1275);
                    }
                    else if (act.Conclusion.Length > 1020)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        stroka3 = act.Conclusion.Substring(765, 255);
                        stroka4 = act.Conclusion.Substring(1020);
                    }
                    else if (act.Conclusion.Length > 765)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510, 255);
                        // For a 1000-character conclusion, stroka0–stroka2 are full and stroka3 =
                        // 1000 − 765 = 235 characters, which later goes to [24].
                        stroka3 = act.Conclusion.Substring(765);
                    }
                    else if (act.Conclusion.Length > 510)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        stroka1 = act.Conclusion.Substring(255, 255);
                        stroka2 = act.Conclusion.Substring(510);
                    }
                    else if (act.Conclusion.Length > 255)
                    {
                        stroka0 = act.Conclusion.Substring(0, 255);
                        // This branch covers 256–510 characters. At exactly 510 it still runs,
                        // since 510 is not above 510, and stroka1 then holds a full 255
                        // characters.
                        stroka1 = act.Conclusion.Substring(255);
                    }
                    else
                    {
                        // Lengths 0–255, the empty string included, stay whole in stroka0 and go
                        // to [21]. All other pieces remain empty.
                        stroka0 = act.Conclusion;
                    }
                }



                // Each placeholder block below reads oSection_сводный.Range again, and Word
                // returns a fresh Range on each read. A successful Find narrows the range it ran
                // on to the match, so taking a new range every time keeps each search over the
                // whole section.
                Microsoft.Office.Interop.Word.Find wdFind = oSection_сводный.Range.Find;
                // This variable holds table 1 of the new document first and table 2 later.
                Microsoft.Office.Interop.Word.Table wordCell;
                // This is the table 1 row being written. It is set to 3 before the expertise loop
                // and goes up by one for each expertise.
                int j_сводный;

                // Each token includes its closing bracket, so "[2]" cannot match inside "[21]" or
                // "[29]", and "[3]" cannot match inside "[30]"–"[39]". Tokens that share a prefix
                // are therefore found independently of one another.
                object findText01 = "[0]";

                // The replacement is held as object because the interop method takes its arguments
                // as object, most of them by ref.
                object replaceText01 = act.ActNumber;
                // The arguments are positional: the first is FindText and the tenth is
                // ReplaceWith. The other thirteen, from the match options through Replace to the
                // trailing match flags, are Missing, so Word uses its defaults for them. The
                // second to fourth arguments are passed without ref, which C# permits for COM
                // calls.
                wdFind.Execute(ref findText01, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText01, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);
                //2

                Microsoft.Office.Interop.Word.Find wdFind1 = oSection_сводный.Range.Find;
                object findText1 = "[1]";

                // [1] shows DateStarts with the day as two digits in guillemets and the month name
                // spelled out, followed by the year and "г" with no period; [7], [17] and [18] add
                // a period after "г". No culture is passed, so the month name follows the thread's
                // current culture.
                object replaceText1 = act.DateStarts.ToString("«dd» MMMM yyyyг");
                wdFind1.Execute(ref findText1, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText1, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);
                //3
                Microsoft.Office.Interop.Word.Find wdFind2 = oSection_сводный.Range.Find;


                object findText2 = "[2]";

                // OwnerName goes into [2] unchanged.
                object replaceText2 = act.OwnerName;
                wdFind2.Execute(ref findText2, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText2, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);
                //4
                Microsoft.Office.Interop.Word.Find wdFind3 = oSection_сводный.Range.Find;


                object findText3 = "[3]";

                // act.Expert is dereferenced here, so an act whose Expert is null fails at this
                // point and the catch block shuts Word down.
                object replaceText3 = act.Expert.FullName;
                wdFind3.Execute(ref findText3, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText3, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);
                //5
                Microsoft.Office.Interop.Word.Find wdFind4 = oSection_сводный.Range.Find;


                object findText4 = "[4]";

                // For ReasonId 5, the reason text gets a prefix chosen by ExpTypeId: 0 gives
                // "плановая " and any other value gives "целевая ". So ReasonId 5 with ExpTypeId 0
                // yields "плановая " followed by Reason.Text. Every other ReasonId passes
                // Reason.Text alone. Reason is read on both paths, so it must not be null.
                object replaceText4 = (act.ReasonId == 5 ? (act.ExpTypeId == 0 ? @"плановая" : @"целевая") + @" " + act.Reason.Text : act.Reason.Text);
                wdFind4.Execute(ref findText4, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText4, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);
                //6
                Microsoft.Office.Interop.Word.Find wdFind5 = oSection_сводный.Range.Find;


                object findText5 = "[5]";

                // MedOrg is dereferenced, so an act whose MedOrg is null fails here.
                object replaceText5 = act.MedOrg.Name;
                wdFind5.Execute(ref findText5, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText5, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);
                //7
                Microsoft.Office.Interop.Word.Find wdFind6 = oSection_сводный.Range.Find;


                object findText6 = "[6]";

                // MTypeString fills [6] as it stands, with no formatting applied.
                object replaceText6 = act.MTypeString;
                wdFind6.Execute(ref findText6, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText6, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);
                //8
                Microsoft.Office.Interop.Word.Find wdFind7 = oSection_сводный.Range.Find;


                object findText7 = "[7]";


                // The reporting period starts on day 1 of Year/Month. The casts turn the act's
                // values into the int arguments that DateTime needs, and a month outside 1–12
                // makes the constructor throw.
                DateTime первОтчДата = new DateTime((int)act.Year,(int)act.Month,1);
                // The period ends on the last day of YearEnd/MonthEnd, which DaysInMonth supplies:
                // an end month of February gives day 28, or 29 in a leap year. The two dates thus
                // always cover whole months, from the first day of the start month to the last day
                // of the end month.
                DateTime последОтчДата = new DateTime((int)act.YearEnd, (int)act.MonthEnd, DateTime.DaysInMonth((int)act.YearEnd,(int)act.MonthEnd));
                // Joins both dates into one phrase: "с ", then the first date, then " по ", then
                // the second date. Both use the guillemet day format with a period after "г".
                string ss = "с " + первОтчДата.ToString("«dd» MMMM yyyyг.") + " по " + последОтчДата.ToString("«dd» MMMM yyyyг.");
                object replaceText7 = ss;
                wdFind7.Execute(ref findText7, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText7, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);
                //9
                Microsoft.Office.Interop.Word.Find wdFind8 = oSection_сводный.Range.Find;


                object findText8 = "[8]";

                // The expertise count goes in as a boxed int, not as a string. It comes from the
                // same collection that the table 1 loop walks, so it matches the number of rows
                // written there.
                object replaceText8 = act.Expertises.Count;
                wdFind8.Execute(ref findText8, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText8, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);


                Microsoft.Office.Interop.Word.Find wdFind9 = oSection_сводный.Range.Find;


                object findText9 = "[9]";


                // dcount fills both [9] and, further on, [12]; dpercent likewise fills [10] and
                // [13]. Changing the source of either value means changing both of its blocks.
                object replaceText9 = act.dcount;
                wdFind9.Execute(ref findText9, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText9, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind10 = oSection_сводный.Range.Find;


                object findText10 = "[10]";

                object replaceText10 = act.dpercent;
                wdFind10.Execute(ref findText10, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText10, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind11 = oSection_сводный.Range.Find;

                object findText11 = "[12]";

                // This is the second use of dcount, under token [12].
                object replaceText11 = act.dcount;
                wdFind11.Execute(ref findText11, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText11, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind12 = oSection_сводный.Range.Find;


                object findText12 = "[13]";

                // This is the second use of dpercent, under token [13].
                object replaceText12 = act.dpercent;
                wdFind12.Execute(ref findText12, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText12, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind13 = oSection_сводный.Range.Find;


                object findText13 = "[14]";

                // nfpsum goes into [14] as it stands, with no number format, unlike the amount in
                // [15].
                object replaceText13 = act.nfpsum;
                wdFind13.Execute(ref findText13, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText13, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind14 = oSection_сводный.Range.Find;


                object findText14 = "[15]";

                // The summary amount is fsum multiplied by the calculator's result for the whole
                // act, formatted with "00.00": at least two integer digits and exactly two
                // decimals. Example: a product of 1234.567 prints as "1234.57", and 5.5 prints as
                // "05.50". Unlike column 9 of table 1, nothing is divided by 100 here.
                object replaceText14 = (act.fsum * calculator.CalculatePenalty(act)).ToString("00.00");
                wdFind14.Execute(ref findText14, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText14, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind15 = oSection_сводный.Range.Find;


                object findText15 = "[16]";

                // This is the first 255 characters of PurposeExp; [16] and [30] together carry the
                // whole text.
                object replaceText15 = purpose1;
                wdFind15.Execute(ref findText15, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText15, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind22 = oSection_сводный.Range.Find;


                object findText22 = "[30]";

                // WriteAllButLastPiece receives the section, the token and purpose2. It runs
                // before the search for the same token below, so whatever it does to the section
                // is already in place when [30] is searched. Its return value is what Find.Execute
                // passes as ReplaceWith. purpose2 is empty when PurposeExp is null or at most 255
                // characters long.
                object replaceText22 = WriteAllButLastPiece(oSection_сводный, "[30]", purpose2);
                wdFind22.Execute(ref findText22, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText22, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind16 = oSection_сводный.Range.Find;


                object findText16 = "[17]";

                // [17] and [18] take DateStartExp and DateEndExp, which are separate from
                // DateStarts in [1] and from the Year/Month reporting period in [7].
                object replaceText16 = act.DateStartExp.ToString("«dd» MMMM yyyyг.");
                wdFind16.Execute(ref findText16, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText16, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind17 = oSection_сводный.Range.Find;


                object findText17 = "[18]";

                object replaceText17 = act.DateEndExp.ToString("«dd» MMMM yyyyг.");
                wdFind17.Execute(ref findText17, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText17, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind18 = oSection_сводный.Range.Find;


                object findText18 = "[19]";

                // MedDoc is dereferenced for its name, so it must be set on the act.
                object replaceText18 = act.MedDoc.MedDocName;
                wdFind18.Execute(ref findText18, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText18, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind19 = oSection_сводный.Range.Find;


                object findText19 = "[20]";

                // DopDoc is passed into [20] unchanged.
                object replaceText19 = act.DopDoc;
                wdFind19.Execute(ref findText19, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText19, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind20 = oSection_сводный.Range.Find;


                object findText20 = "[21]";

                // stroka0 to stroka7 fill [21] to [28] one to one. A conclusion of up to 255
                // characters lands entirely in [21].
                object replaceText20 = stroka0;
                wdFind20.Execute(ref findText20, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText20, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind21 = oSection_сводный.Range.Find;


                object findText21 = "[22]";

                // stroka1 is non-empty only for conclusions longer than 255 characters.
                object replaceText21 = stroka1;
                wdFind21.Execute(ref findText21, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText21, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind23 = oSection_сводный.Range.Find;


                object findText23 = "[23]";

                // In general, stroka k is non-empty exactly when the conclusion is longer than 255
                // × k characters; stroka2 here needs more than 510.
                object replaceText23 = stroka2;
                wdFind23.Execute(ref findText23, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText23, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind24 = oSection_сводный.Range.Find;


                object findText24 = "[24]";

                // stroka3 is non-empty from 766 characters on.
                object replaceText24 = stroka3;
                wdFind24.Execute(ref findText24, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText24, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind25 = oSection_сводный.Range.Find;


                object findText25 = "[25]";

                object replaceText25 = stroka4;
                wdFind25.Execute(ref findText25, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText25, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind26 = oSection_сводный.Range.Find;


                object findText26 = "[26]";

                object replaceText26 = stroka5;
                wdFind26.Execute(ref findText26, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText26, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind27 = oSection_сводный.Range.Find;


                object findText27 = "[27]";

                object replaceText27 = stroka6;
                wdFind27.Execute(ref findText27, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText27, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind28 = oSection_сводный.Range.Find;


                object findText28 = "[28]";

                object replaceText28 = stroka7;
                wdFind28.Execute(ref findText28, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText28, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind29 = oSection_сводный.Range.Find;


                object findText29 = "[31]";

                // The conclusion sequence jumps from [28] to [31] here, because [29] and [30] are
                // taken by the director's name and the rest of the purpose. stroka8 to stroka22
                // then fill [31] to [45] in order.
                object replaceText29 = stroka8;
                wdFind29.Execute(ref findText29, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText29, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind30 = oSection_сводный.Range.Find;


                object findText30 = "[32]";

                // stroka9, used for [32], is the piece that starts at character 2295.
                object replaceText30 = stroka9;
                wdFind30.Execute(ref findText30, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText30, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind31 = oSection_сводный.Range.Find;


                object findText31 = "[33]";

                object replaceText31 = stroka10;
                wdFind31.Execute(ref findText31, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText31, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind32 = oSection_сводный.Range.Find;


                object findText32 = "[34]";

                object replaceText32 = stroka11;
                wdFind32.Execute(ref findText32, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText32, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind33 = oSection_сводный.Range.Find;


                object findText33 = "[35]";

                object replaceText33 = stroka12;
                wdFind33.Execute(ref findText33, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText33, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind34 = oSection_сводный.Range.Find;


                object findText34 = "[36]";

                object replaceText34 = stroka13;
                wdFind34.Execute(ref findText34, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText34, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind35 = oSection_сводный.Range.Find;


                object findText35 = "[37]";

                object replaceText35 = stroka14;
                wdFind35.Execute(ref findText35, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText35, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind36 = oSection_сводный.Range.Find;


                object findText36 = "[38]";

                object replaceText36 = stroka15;
                wdFind36.Execute(ref findText36, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText36, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind37 = oSection_сводный.Range.Find;


                object findText37 = "[39]";

                object replaceText37 = stroka16;
                wdFind37.Execute(ref findText37, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText37, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind38 = oSection_сводный.Range.Find;


                object findText38 = "[40]";

                object replaceText38 = stroka17;
                wdFind38.Execute(ref findText38, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText38, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind39 = oSection_сводный.Range.Find;


                object findText39 = "[41]";

                object replaceText39 = stroka18;
                wdFind39.Execute(ref findText39, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText39, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind40 = oSection_сводный.Range.Find;


                object findText40 = "[42]";

                object replaceText40 = stroka19;
                wdFind40.Execute(ref findText40, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText40, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind41 = oSection_сводный.Range.Find;


                object findText41 = "[43]";

                object replaceText41 = stroka20;
                wdFind41.Execute(ref findText41, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText41, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind42 = oSection_сводный.Range.Find;


                object findText42 = "[44]";

                // stroka21 covers characters 5355 to 5609 of the conclusion.
                object replaceText42 = stroka21;
                wdFind42.Execute(ref findText42, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText42, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind43 = oSection_сводный.Range.Find;


                object findText43 = "[45]";

                // stroka22 is the last piece capped at 255 characters. It is non-empty only for
                // conclusions longer than 5610 characters.
                object replaceText43 = stroka22;
                wdFind43.Execute(ref findText43, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText43, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                Microsoft.Office.Interop.Word.Find wdFind44 = oSection_сводный.Range.Find;


                object findText44 = "[46]";

                // Like [30], [46] goes through WriteAllButLastPiece, here with stroka23, the
                // uncapped remainder past character 5865. It is empty unless the conclusion is
                // longer than that, and only then can this token's text exceed 255 characters.
                object replaceText44 = WriteAllButLastPiece(oSection_сводный, "[46]", stroka23);
                wdFind44.Execute(ref findText44, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText44, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);


                // Like every block, this one reads a fresh Range, so the search spans the whole
                // first section.
                Microsoft.Office.Interop.Word.Find wdFind45 = oSection_сводный.Range.Find;


                object findText45 = "[29]";

                // Director must be set. Its FullName fills [29], the last placeholder handled
                // before the tables.
                object replaceText45 = act.Director.FullName;
                wdFind45.Execute(ref findText45, missingObj_сводный,
                               missingObj_сводный, missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref replaceText45, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный,
                                       ref missingObj_сводный, ref missingObj_сводный);

                // Tables[1] is the document's first table, 1-based like the sections. The document
                // needs at least two tables, and with any expertises the first table needs a third
                // row; otherwise the cell accesses below throw into the catch block.
                wordCell = oDoc_сводный.Tables[1];
                // Writing starts at row 3, so rows 1 and 2 keep whatever the template has in them.
                // Column 1 shows j_сводный − 2, so row 3 is numbered "1.".
                j_сводный = 3;


                // One row is written per expertise, in the collection's enumeration order. With no
                // expertises nothing is written, and row 3 keeps its template content.
                foreach (var z_сводный in act.Expertises)
                {

                    // Cell(row, column) is 1-based, and setting Range.Text replaces whatever the
                    // template placed in that cell.
                    wordCell.Cell(j_сводный, 1).Range.Text = (j_сводный - 2).ToString() + ".";
                    // Columns 2 to 5 copy the event's text fields as they are. datestart and
                    // dateend get no date formatting here.
                    wordCell.Cell(j_сводный, 2).Range.Text = z_сводный.Event.PolicyNumber;
                    wordCell.Cell(j_сводный, 3).Range.Text = z_сводный.Event.DocNumber;
                    wordCell.Cell(j_сводный, 4).Range.Text = z_сводный.Event.datestart;
                    wordCell.Cell(j_сводный, 5).Range.Text = z_сводный.Event.dateend;
                    // fp_tp uses the same "00.00" format as the amounts below, with two decimals
                    // and at least two integer digits, so 7 prints as "07.00".
                    wordCell.Cell(j_сводный, 6).Range.Text = z_сводный.Event.fp_tp.ToString("00.00");
                    // Sanction is read only when SanctionId is 2 or more. For 0 or 1 the cell
                    // shows "-", and a null Sanction is never touched.
                    wordCell.Cell(j_сводный, 7).Range.Text = z_сводный.SanctionId >= 2 ? z_сводный.Sanction.Code : "-";
                    // nfp_tp of the expertise is formatted the same way as column 6.
                    wordCell.Cell(j_сводный, 8).Range.Text = (z_сводный.nfp_tp).ToString("00.00");

                    // The row amount is the act-level penalty times the expertise's fine, divided
                    // by 100, so fine acts as a percentage. Example: a penalty of 2000 and a fine
                    // of 30 give 2000 × 30 / 100 = 600, shown as "600.00". CalculatePenalty(act)
                    // is called again for every row with the same act.
                    wordCell.Cell(j_сводный, 9).Range.Text = (calculator.CalculatePenalty(act) * z_сводный.fine / 100).ToString("00.00");
                    // A row is appended only while more expertises remain, so nothing is added
                    // after the last one. Example with 3 expertises: rows 3, 4 and 5 are written,
                    // and rows are added after the first and second only, because at row 5 the
                    // test is 3 < 3.
                    if (j_сводный - 2 < act.Expertises.Count)
                    {
                        // With BeforeRow left Missing, Word appends the new row at the end of the
                        // table.
                        wordCell.Rows.Add(ref missingObj_сводный);
                    }
                    // After this step, j_сводный − 2 equals the number of expertises written so
                    // far.
                    j_сводный++;
                }



                // Table 2 lists violation comments, each labeled with the number its expertise has
                // in column 1 of table 1.
                wordCell = oDoc_сводный.Tables[2];

                // Comments go to the table's rows in order; row_сводный counts the rows written.
                int row_сводный = 0;
                // i runs from 1 so that it matches the 1-based number shown in table 1 for the
                // same expertise, provided Expertises enumerates in the same order both times.
                for (int i = 1; i <= act.Expertises.Count; i++)
                {
                    // ElementAt(i − 1) maps the 1-based counter back to the 0-based position in
                    // the collection.
                    Expertise z_сводный = act.Expertises.ElementAt(i - 1);
                    // Only a null comment is skipped; an empty string still gets its own row, with
                    // an empty second cell. Example: comments on expertises 2 and 4 only give row
                    // 1 "п.2." and row 2 "п.4.".
                    if (z_сводный.ViolationComment != null)
                    {
                        // The first row comes from the template, so a row is added only from the
                        // second comment on.
                        if (++row_сводный > 1)
                        {
                            wordCell.Rows.Add(ref missingObj_сводный);
                        }
                        // The row is labeled with the expertise position i, not with row_сводный,
                        // so skipped expertises leave gaps in the numbering.
                        wordCell.Cell(row_сводный, 1).Range.Text = @"п." + i.ToString() + ".";
                        // The comment text is written whole. Cell text goes through Range.Text,
                        // not Find.Execute, so the 255-character replacement limit does not apply
                        // here.
                        wordCell.Cell(row_сводный, 2).Range.Text = z_сводный.ViolationComment;
                    }
                }


            }
            catch (Exception theException)
            {
                // oDoc_сводный is still null when the failure came from creating the document, and
                // then there is nothing to close.
                if (oDoc_сводный != null)
                {
                    // SaveChanges false discards the half-filled document instead of saving it.
                    oDoc_сводный.Close(ref falseObj_сводный, ref missingObj_сводный, ref missingObj_сводный);
                }
                // Shuts down the Word instance started by this method, which was never made
                // visible.
                oWord_сводный.Quit(ref missingObj_сводный, ref missingObj_сводный, ref missingObj_сводный);
                // Clearing both references drops this method's hold on the COM objects after they
                // have been closed.
                oDoc_сводный = null;
                oWord_сводный = null;
                // Throws the same exception object again, so the caller sees the failure once Word
                // has been shut down.
                throw theException;
            }

            // This is reached only when every step succeeded. Word, hidden until now, is shown
            // with the filled document, which stays unsaved and open for the user; Word is not
            // quit here.
            oWord_сводный.Visible = true;
        }
    }
}
