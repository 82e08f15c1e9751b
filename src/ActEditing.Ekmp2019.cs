/*
 * Fills a Word template for the 2019 act with data from an Act and its Expertise, then shows the
 * result to the user in a visible Word window. The method first cuts each long free-text field
 * into 255-character pieces, one piece per template marker. It then creates a new document from
 * the template and runs one Find/Replace for each bracketed marker in the first section. The order
 * of the replacements matters, because "[0]" is searched twice and each search sees only the text
 * that earlier replacements left. If any step throws, the document is closed without saving, Word
 * is quit and the exception goes back to the caller. On success Word keeps running with the
 * unsaved document open.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ActsExpertise;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для ActEditing.xaml
    /// </summary>
    public partial class ActEditing : System.Windows.Window
    {
        
        /// <summary>
        /// Requires act and exp together with the nested objects that are read directly:
        /// act.Expert, act.MedOrg, act.MedDoc, act.Reason, act.Director, exp.Event and exp.Sanction
        /// must be non-null, and so must act.Expert.Speciality, because its Length is read. The
        /// method returns nothing; its output is the open Word window. Any exception raised after
        /// Word has started ends with Word closed and the exception rethrown.
        /// </summary>
        public void экмп_2019(Act act, Expertise exp)
        {
            // The calculator is chosen by the act's year and month, before Word is started, so a
            // failure here leaves no Word process behind. It is used once, for the penalty amount
            // written to "[10]".
            IPenaltyCalculator penaltyCalculator = PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month);
            // Starts a Word instance through COM. It stays hidden until the last line of the
            // method. The catch block quits it on failure; on success it is left running for the
            // user.
            Microsoft.Office.Interop.Word._Application wordapp = new Microsoft.Office.Interop.Word.Application();
            // Stays null until Documents.Add succeeds. The catch block checks it to decide whether
            // there is a document to close.
            Microsoft.Office.Interop.Word._Document worddoc = null;
            // Passed for every optional COM argument so that Word applies that argument's default
            // value.
            object missing = System.Reflection.Missing.Value;
            // Despite its name this holds false. It is passed as SaveChanges to Close in the catch
            // block, so a partly filled document is discarded rather than saved.
            object yes = false;

            try
            {
                // Pieces of the conclusion and recommendation texts, one per template marker. Any
                // piece that is not filled stays empty, so its marker is replaced with nothing
                // instead of staying in the document as bracketed text. purpose2 is declared here
                // and filled below.
                string concl1 = "", concl2 = "", concl3 = "", concl4 = "", concl5 = "", concl6 = "", concl7 = "", concl8 = "",
                    recom1 = "", recom2 = "", recom3 = "", recom4 = "", recom5 = "", recom6 = "", recom7 = "", recom8 = "", purpose2 = "";

                string purpose1 = "";
                // Purpose has at most two parts: the first 255 characters and everything after
                // them. For example, a 300-character purpose gives a purpose1 of 255 and a
                // purpose2 of 45. A null purpose leaves both parts empty, which clears "[47]" and
                // "[48]".
                if (act.PurposeExp != null)
                {
                    // Every field in this method is cut at 255 characters. That is the longest
                    // replacement text Word's Find.Execute accepts, so each piece can go through a
                    // single Find/Replace call.
                    if (act.PurposeExp.Length > 255)
                    {
                        purpose1 = act.PurposeExp.Substring(0, 255);
                        // This remainder has no upper bound. It is not replaced directly; it goes
                        // through WriteAllButLastPiece for "[48]".
                        purpose2 = act.PurposeExp.Substring(255);
                    }
                    else
                    {
                        // A purpose of 255 characters or fewer, including an empty string, goes
                        // whole into purpose1, and purpose2 stays empty.
                        purpose1 = act.PurposeExp;
                    }
                }

                // Recommendation is cut into up to eight pieces at offsets 0, 255, 510, 765, 1020,
                // 1275, 1530 and 1785. The branches are tested from longest to shortest, so
                // exactly one runs. In each branch the last piece takes the whole remainder
                // through Substring(start), and the pieces after it stay empty.
                if (act.Recommendation != null)
                {
                    // Only in this top branch can the last piece be longer than 255 characters.
                    // For example, a 2200-character text leaves recom8 with 415 characters. In
                    // every shorter branch the final piece holds between 1 and 255 characters.
                    if (act.Recommendation.Length > 1785)
                    {
                        recom1 = act.Recommendation.Substring(0, 255);
                        recom2 = act.Recommendation.Substring(255, 255);
                        recom3 = act.Recommendation.Substring(510, 255);
                        recom4 = act.Recommendation.Substring(765, 255);
                        recom5 = act.Recommendation.Substring(1020, 255);
                        recom6 = act.Recommendation.Substring(1275, 255);
                        recom7 = act.Recommendation.Substring(1530, 255);
                        // This open-ended piece is later passed to WriteAllButLastPiece for marker
                        // "[43]" instead of being replaced directly.
                        recom8 = act.Recommendation.Substring(1785);
                    }
                    else if (act.Recommendation.Length > 1530)
                    {
                        // Example: a length of 1600 lands in this branch. recom1 to recom6 hold
                        // 255 characters each (1530 in total), recom7 holds the last 70, and
                        // recom8 stays empty.
                        recom1 = act.Recommendation.Substring(0, 255);
                        recom2 = act.Recommendation.Substring(255, 255);
                        recom3 = act.Recommendation.Substring(510, 255);
                        recom4 = act.Recommendation.Substring(765, 255);
                        recom5 = act.Recommendation.Substring(1020, 255);
                        recom6 = act.Recommendation.Substring(1275, 255);
                        recom7 = act.Recommendation.Substring(1530);
                    }
                    else if (act.Recommendation.Length > 1275)
                    {
                        // Length 1276 to 1530: six pieces, the sixth taking everything from offset
                        // 1275 onward.
                        recom1 = act.Recommendation.Substring(0, 255);
                        recom2 = act.Recommendation.Substring(255, 255);
                        recom3 = act.Recommendation.Substring(510, 255);
                        recom4 = act.Recommendation.Substring(765, 255);
                        recom5 = act.Recommendation.Substring(1020, 255);
                        recom6 = act.Recommendation.Substring(1275);

                    }
                    else if (act.Recommendation.Length > 1020)
                    {
                        // Length 1021 to 1275: five pieces, so recom6 to recom8 stay empty and
                        // their markers are cleared.
                        recom1 = act.Recommendation.Substring(0, 255);
                        recom2 = act.Recommendation.Substring(255, 255);
                        recom3 = act.Recommendation.Substring(510, 255);
                        recom4 = act.Recommendation.Substring(765, 255);
                        recom5 = act.Recommendation.Substring(1020);
                    }
                    else if (act.Recommendation.Length > 765)
                    {
                        // Length 766 to 1020: four pieces.
                        recom1 = act.Recommendation.Substring(0, 255);
                        recom2 = act.Recommendation.Substring(255, 255);
                        recom3 = act.Recommendation.Substring(510, 255);
                        recom4 = act.Recommendation.Substring(765);

                    }
                    else if (act.Recommendation.Length > 510)
                    {
                        // Length 511 to 765: three pieces, the third taking the rest from offset
                        // 510.
                        recom1 = act.Recommendation.Substring(0, 255);
                        recom2 = act.Recommendation.Substring(255, 255);
                        recom3 = act.Recommendation.Substring(510);

                    }
                    else if (act.Recommendation.Length > 255)
                    {
                        // A length of exactly 510 lands here, not in the branch above, because the
                        // tests use > rather than >=. recom1 gets 255 characters and recom2 gets
                        // the other 255.
                        recom1 = act.Recommendation.Substring(0, 255);
                        recom2 = act.Recommendation.Substring(255);

                    }
                    else
                    {
                        // Texts of 255 characters or fewer, including an empty string, go into
                        // recom1 unchanged.
                        recom1 = act.Recommendation;
                    }
                }

                // Uses the same eight-piece split and offsets as the recommendation. The
                // conclusion pieces go to markers "[15]", "[18]", "[19]", "[20]", "[21]", "[22]",
                // "[44]" and "[45]", in that order.
                if (act.Conclusion != null)
                {
                    // As with the recommendation, only this branch can leave a final piece
                    // (concl8) longer than 255 characters. That piece is handed to
                    // WriteAllButLastPiece for "[45]".
                    if (act.Conclusion.Length > 1785)
                    {
                        concl1 = act.Conclusion.Substring(0, 255);
                        concl2 = act.Conclusion.Substring(255, 255);
                        concl3 = act.Conclusion.Substring(510, 255);
                        concl4 = act.Conclusion.Substring(765, 255);
                        concl5 = act.Conclusion.Substring(1020, 255);
                        concl6 = act.Conclusion.Substring(1275, 255);
                        concl7 = act.Conclusion.Substring(1530, 255);
                        concl8 = act.Conclusion.Substring(1785);
                    }
                    else if (act.Conclusion.Length > 1530)
                    {
                        concl1 = act.Conclusion.Substring(0, 255);
                        concl2 = act.Conclusion.Substring(255, 255);
                        concl3 = act.Conclusion.Substring(510, 255);
                        concl4 = act.Conclusion.Substring(765, 255);
                        concl5 = act.Conclusion.Substring(1020, 255);
                        concl6 = act.Conclusion.Substring(1275, 255);
                        // Example: a 1700-character conclusion fills concl1 to concl6 with 255
                        // characters each and concl7 with 170. concl8 stays empty.
                        concl7 = act.Conclusion.Substring(1530);
                    }
                    else if (act.Conclusion.Length > 1275)
                    {
                        concl1 = act.Conclusion.Substring(0, 255);
                        concl2 = act.Conclusion.Substring(255, 255);
                        concl3 = act.Conclusion.Substring(510, 255);
                        concl4 = act.Conclusion.Substring(765, 255);
                        concl5 = act.Conclusion.Substring(1020, 255);
                        concl6 = act.Conclusion.Substring(1275);

                    }
                    else if (act.Conclusion.Length > 1020)
                    {
                        concl1 = act.Conclusion.Substring(0, 255);
                        concl2 = act.Conclusion.Substring(255, 255);
                        concl3 = act.Conclusion.Substring(510, 255);
                        concl4 = act.Conclusion.Substring(765, 255);
                        concl5 = act.Conclusion.Substring(1020);
                    }
                    else if (act.Conclusion.Length > 765)
                    {
                        concl1 = act.Conclusion.Substring(0, 255);
                        concl2 = act.Conclusion.Substring(255, 255);
                        concl3 = act.Conclusion.Substring(510, 255);
                        concl4 = act.Conclusion.Substring(765);

                    }
                    else if (act.Conclusion.Length > 510)
                    {
                        concl1 = act.Conclusion.Substring(0, 255);
                        concl2 = act.Conclusion.Substring(255, 255);
                        concl3 = act.Conclusion.Substring(510);

                    }
                    else if (act.Conclusion.Length > 255)
                    {
                        concl1 = act.Conclusion.Substring(0, 255);
                        concl2 = act.Conclusion.Substring(255);

                    }
                    else
                    {
                        // A null conclusion skips this whole block instead, leaving all eight
                        // pieces empty.
                        concl1 = act.Conclusion;
                    }
                }

                // OsnDiag is cut into up to five pieces for "[23]", "[24]", "[31]", "[32]" and
                // "[33]". DopDiag is cut into up to six pieces for "[14]", "[25]", "[26]", "[28]",
                // "[29]" and "[30]". All pieces start empty, so a null source clears all of its
                // markers.
                string diag1, diag2, diag3, diag4, diag5;
                diag1 = diag2 = diag3 = diag4 = diag5 = "";
                string point3_1exp, point3_2exp, point3_3exp, point3_4exp, point3_5exp, point3_6exp;
                point3_1exp = point3_2exp = point3_3exp = point3_4exp = point3_5exp = point3_6exp = "";
                if (exp.OsnDiag != null)
                {
                    // The fifth piece takes everything from offset 1020 onward. For example, an
                    // 1100-character diagnosis gives four full pieces and a diag5 of 80
                    // characters, while a 3000-character diagnosis gives a diag5 of 1980.
                    if (exp.OsnDiag.Length > 1020)
                    {
                        diag1 = exp.OsnDiag.Substring(0, 255);
                        diag2 = exp.OsnDiag.Substring(255, 255);
                        diag3 = exp.OsnDiag.Substring(510, 255);
                        diag4 = exp.OsnDiag.Substring(765, 255);
                        diag5 = exp.OsnDiag.Substring(1020);
                    }
                    else if (exp.OsnDiag.Length > 765)
                    {
                        diag1 = exp.OsnDiag.Substring(0, 255);
                        diag2 = exp.OsnDiag.Substring(255, 255);
                        diag3 = exp.OsnDiag.Substring(510, 255);
                        diag4 = exp.OsnDiag.Substring(765);
                    }
                    else if (exp.OsnDiag.Length > 510)
                    {
                        diag1 = exp.OsnDiag.Substring(0, 255);
                        diag2 = exp.OsnDiag.Substring(255, 255);
                        diag3 = exp.OsnDiag.Substring(510);
                    }
                    else if (exp.OsnDiag.Length > 255)
                    {
                        diag1 = exp.OsnDiag.Substring(0, 255);
                        diag2 = exp.OsnDiag.Substring(255);
                    }
                    else
                    {
                        // A diagnosis of 255 characters or fewer fits in the first marker, "[23]".
                        diag1 = exp.OsnDiag;
                    }
                }
                if (exp.DopDiag != null)
                {
                    // The sixth piece starts at offset 1275 and has no upper length bound. It is
                    // the one passed to WriteAllButLastPiece for "[30]".
                    if (exp.DopDiag.Length > 1275)
                    {
                        point3_1exp = exp.DopDiag.Substring(0, 255);
                        point3_2exp = exp.DopDiag.Substring(255, 255);
                        point3_3exp = exp.DopDiag.Substring(510, 255);
                        point3_4exp = exp.DopDiag.Substring(765, 255);
                        point3_5exp = exp.DopDiag.Substring(1020, 255);
                        point3_6exp = exp.DopDiag.Substring(1275);
                    }
                    else if (exp.DopDiag.Length > 1020)
                    {
                        point3_1exp = exp.DopDiag.Substring(0, 255);
                        point3_2exp = exp.DopDiag.Substring(255, 255);
                        point3_3exp = exp.DopDiag.Substring(510, 255);
                        point3_4exp = exp.DopDiag.Substring(765, 255);
                        point3_5exp = exp.DopDiag.Substring(1020);
                    }
                    else if (exp.DopDiag.Length > 765)
                    {
                        point3_1exp = exp.DopDiag.Substring(0, 255);
                        point3_2exp = exp.DopDiag.Substring(255, 255);
                        point3_3exp = exp.DopDiag.Substring(510, 255);
                        point3_4exp = exp.DopDiag.Substring(765);
                    }
                    else if (exp.DopDiag.Length > 510)
                    {
                        point3_1exp = exp.DopDiag.Substring(0, 255);
                        point3_2exp = exp.DopDiag.Substring(255, 255);
                        // Example: a 600-character DopDiag gives two pieces of 255 and a third of
                        // 90. point3_4exp to point3_6exp stay empty.
                        point3_3exp = exp.DopDiag.Substring(510);
                    }
                    else if (exp.DopDiag.Length > 255)
                    {
                        point3_1exp = exp.DopDiag.Substring(0, 255);
                        point3_2exp = exp.DopDiag.Substring(255);
                    }
                    else
                    {
                        point3_1exp = exp.DopDiag;
                    }
                }

                // The path is resolved against the process's current directory, not the
                // executable's folder. The program must therefore run with a working directory
                // that contains Templates\Акт_ЭКМП_2019.dot, or Documents.Add fails and the catch
                // block runs.
                object template = Environment.CurrentDirectory + "\\Templates\\Акт_ЭКМП_2019.dot";
                // Documents.Add creates a new, untitled document based on the .dot template, so
                // the template file itself is not changed by the replacements below.
                worddoc = wordapp.Documents.Add(ref template, ref missing, ref missing, ref missing);
                // Sections is 1-based, so this is the first section of the document. Despite the
                // variable name it is a Section, not the Selection, and only text inside its range
                // is searched by any of the calls below.
                Microsoft.Office.Interop.Word.Section worddocSelection = worddoc.Sections[1];
                // Word redefines a Range to the matched text when a Range-based Find succeeds.
                // Each later block therefore reads worddocSelection.Range again, so every search
                // starts from the whole first section.
                Microsoft.Office.Interop.Word.Find find = worddocSelection.Range.Find;
                // Option holders for Execute, all set to missing. This leaves match case, whole
                // word, wildcards, sounds-like, word forms, direction and wrap at Word's defaults.
                // Because wildcards are off, the square brackets in the markers are matched as
                // literal characters.
                object findText, replaceWith, matchCase = missing, matchWholeWord = missing, matchWildCards = missing,
                    matchSoundsLike = missing, matchAllWordForms = missing, forward = missing, wrap = missing;

                // ActNumber goes into "[0]". Because each marker includes its closing bracket,
                // "[1]" cannot match inside "[10]", "[11]" or "[111]", and "[7]" cannot match
                // inside "[70]".
                Object Val_7_find = "[0]";
                Object Val_7_repl = act.ActNumber;
                // Arguments follow Execute's fixed positional order: find text first, the seven
                // options next, Format ninth and ReplaceWith tenth. Replace and the last four
                // options are passed as missing.
                find.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
                    ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                // The same "[0]" marker is searched again, this time with the expertise type text.
                // This call runs after the ActNumber replacement, so it can only act on a "[0]"
                // that the first call left in the section. Swapping the two blocks changes which
                // value appears where.
                Microsoft.Office.Interop.Word.Find find_12 = worddocSelection.Range.Find;
                // From here on the blocks alternate between two pairings. Blocks like this one
                // pass Val_7_find as the text to find and replaceWith as the replacement. The next
                // kind passes findText and Val_7_repl. The unused member of each pair is set to
                // missing, and every option is reset to missing before each call, so a new block
                // must keep its find and replacement variables matched to the arguments it passes.
                Val_7_find = "[0]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                replaceWith = act.ExpTypeString;
                findText = missing;
                // The same expertise type text is also written to "[16]" further down.
                find_12.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_1 = worddocSelection.Range.Find;
                findText = "[1]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Start date for "[1]". In the custom format, the guillemets and the trailing "г"
                // are copied literally, the day has two digits, the year has four, and MMMM is the
                // full month name from the current culture. Unlike "[6]" and "[34]", no dot
                // follows the "г".
                Val_7_repl = act.DateStarts.ToString("«dd» MMMM yyyyг");
                replaceWith = missing;
                find_1.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_3 = worddocSelection.Range.Find;
                Val_7_find = "[2]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Speciality is appended after " по специальности " only when it is longer than
                // one character, so an empty or one-character value produces just the name. "[46]"
                // later receives the bare full name.
                replaceWith = act.Expert.FullName + (act.Expert.Speciality.Length > 1 ? " по специальности " + act.Expert.Speciality : "");
                findText = missing;
                find_3.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_4 = worddocSelection.Range.Find;
                findText = "[3]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // The policy number comes from the expertise's Event, not from the act.
                Val_7_repl = exp.Event.PolicyNumber;
                replaceWith = missing;
                find_4.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_5 = worddocSelection.Range.Find;
                Val_7_find = "[4]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Name of the act's medical organisation for "[4]".
                replaceWith = act.MedOrg.Name;
                findText = missing;
                find_5.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_6 = worddocSelection.Range.Find;
                findText = "[5]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // act.MTypeString goes into "[5]" as it stands.
                Val_7_repl = act.MTypeString;
                replaceWith = missing;
                find_6.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_7 = worddocSelection.Range.Find;
                Val_7_find = "[6]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Builds "с <start> по <end>" from the event's start and end dates. Each date uses
                // the same pattern as "[1]" plus a final dot. The act's own period is written to
                // "[34]" later in the same form.
                replaceWith = "с " + exp.Event.StartDate.ToString("«dd» MMMM yyyyг.") + " по " + exp.Event.EndDate.ToString("«dd» MMMM yyyyг.");
                findText = missing;
                find_7.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_10 = worddocSelection.Range.Find;
                findText = "[7]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // "[7]" receives only the sanction code, and "[70]" below receives the sanction's
                // code and text. Both come from the same exp.Sanction.
                Val_7_repl = exp.Sanction.Code;
                replaceWith = missing;
                find_10.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_11 = worddocSelection.Range.Find;
                Val_7_find = "[70]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                replaceWith = exp.Sanction.CodeAndText;
                findText = missing;
                find_11.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_13 = worddocSelection.Range.Find;
                findText = "[8]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Writes exp.Event.fp_tp minus exp.nfp_tp. The next block writes exp.nfp_tp itself
                // to "[9]", so the two markers add up to exp.Event.fp_tp. For example, 12 and 5
                // give 7 here and 5 in "[9]". The value is passed as a number, not as a formatted
                // string.
                Val_7_repl = exp.Event.fp_tp - exp.nfp_tp;
                replaceWith = missing;
                find_13.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_14 = worddocSelection.Range.Find;
                Val_7_find = "[9]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Unlike "[10]", this number goes to Word without a format string.
                replaceWith = exp.nfp_tp;
                findText = missing;
                find_14.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_15 = worddocSelection.Range.Find;
                findText = "[10]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Multiplies the calculator's result for this act by exp.fine and divides by 100.
                // For example, 20000 with a fine of 30 gives 6000, written as "6000.00". The
                // "00.00" format pads to at least two integer digits and two decimals (5 becomes
                // "05.00"), and the decimal separator comes from the current culture.
                Val_7_repl = (penaltyCalculator.CalculatePenalty(act) * exp.fine / 100).ToString("00.00");
                replaceWith = missing;
                find_15.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_16 = worddocSelection.Range.Find;
                Val_7_find = "[11]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Name of the act's medical document for "[11]".
                replaceWith = act.MedDoc.MedDocName;
                findText = missing;
                find_16.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_18 = worddocSelection.Range.Find;
                findText = "[111]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // The event's document number goes into "[111]". That marker is separate from
                // "[11]" above, because "[11]" would need a closing bracket right after its second
                // 1.
                Val_7_repl = exp.Event.DocNumber;
                replaceWith = missing;
                find_18.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_19 = worddocSelection.Range.Find;
                Val_7_find = "[12]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // act.DopDoc is written to "[12]" without splitting, so it is not cut to the
                // 255-character pieces used for other free text.
                replaceWith = act.DopDoc;
                findText = missing;
                find_19.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_20 = worddocSelection.Range.Find;
                findText = "[13]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // A space is appended to the event diagnosis. Because string concatenation treats
                // null as empty, a null Diag still produces a single space.
                Val_7_repl = exp.Event.Diag + " ";
                replaceWith = missing;
                find_20.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_21 = worddocSelection.Range.Find;
                Val_7_find = "[23]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // First OsnDiag piece. The remaining pieces follow in "[24]", "[31]", "[32]" and
                // "[33]"; the marker numbers are not consecutive, so the piece-to-marker mapping
                // exists only in these blocks.
                replaceWith = diag1;
                findText = missing;
                find_21.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_22 = worddocSelection.Range.Find;
                findText = "[24]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Second OsnDiag piece; it is empty when OsnDiag has 255 characters or fewer.
                Val_7_repl = diag2;
                replaceWith = missing;
                find_22.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_23 = worddocSelection.Range.Find;
                Val_7_find = "[31]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Third OsnDiag piece, covering offsets 510 to 764 of the diagnosis.
                replaceWith = diag3;
                findText = missing;
                find_23.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_24 = worddocSelection.Range.Find;
                findText = "[32]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Fourth OsnDiag piece, covering offsets 765 to 1019.
                Val_7_repl = diag4;
                replaceWith = missing;
                find_24.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_25 = worddocSelection.Range.Find;
                Val_7_find = "[33]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // For the last, unbounded OsnDiag piece, WriteAllButLastPiece is called with the
                // section, the marker and diag5 while the replacement is being assigned, which is
                // before this Execute runs. Its return value becomes the replacement for "[33]".
                // The same pattern is used for each field's final piece: "[30]", "[45]", "[48]"
                // and "[43]".
                replaceWith = WriteAllButLastPiece(worddocSelection, "[33]", diag5);
                findText = missing;
                find_25.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_26 = worddocSelection.Range.Find;
                findText = "[14]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // First DopDiag piece. This field uses markers "[14]", "[25]", "[26]", "[28]",
                // "[29]" and "[30]"; "[27]" is used later for the director's name.
                Val_7_repl = point3_1exp;
                replaceWith = missing;
                find_26.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_27 = worddocSelection.Range.Find;
                Val_7_find = "[25]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Second DopDiag piece, offsets 255 to 509.
                replaceWith = point3_2exp;
                findText = missing;
                find_27.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_28 = worddocSelection.Range.Find;
                findText = "[26]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Third DopDiag piece, offsets 510 to 764.
                Val_7_repl = point3_3exp;
                replaceWith = missing;
                find_28.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_29 = worddocSelection.Range.Find;
                Val_7_find = "[28]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Fourth DopDiag piece, offsets 765 to 1019.
                replaceWith = point3_4exp;
                findText = missing;
                find_29.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_30 = worddocSelection.Range.Find;
                findText = "[29]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Fifth DopDiag piece, offsets 1020 to 1274.
                Val_7_repl = point3_5exp;
                replaceWith = missing;
                find_30.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_31 = worddocSelection.Range.Find;
                Val_7_find = "[30]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // The final DopDiag piece goes through WriteAllButLastPiece, like "[33]", before
                // "[30]" is replaced with that method's return value.
                replaceWith = WriteAllButLastPiece(worddocSelection, "[30]", point3_6exp);
                findText = missing;
                find_31.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_32 = worddocSelection.Range.Find;
                findText = "[15]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // First conclusion piece. The following pieces go to "[18]" through "[22]", then
                // "[44]" and "[45]".
                Val_7_repl = concl1;
                replaceWith = missing;
                find_32.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_33 = worddocSelection.Range.Find;
                Val_7_find = "[18]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Second conclusion piece, offsets 255 to 509.
                replaceWith = concl2;
                findText = missing;
                find_33.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_34 = worddocSelection.Range.Find;
                findText = "[19]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Third conclusion piece, offsets 510 to 764.
                Val_7_repl = concl3;
                replaceWith = missing;
                find_34.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_35 = worddocSelection.Range.Find;
                Val_7_find = "[20]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Fourth conclusion piece, offsets 765 to 1019.
                replaceWith = concl4;
                findText = missing;
                find_35.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_36 = worddocSelection.Range.Find;
                findText = "[21]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Fifth conclusion piece, offsets 1020 to 1274.
                Val_7_repl = concl5;
                replaceWith = missing;
                find_36.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_37 = worddocSelection.Range.Find;
                Val_7_find = "[22]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Sixth conclusion piece, offsets 1275 to 1529.
                replaceWith = concl6;
                findText = missing;
                find_37.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_38 = worddocSelection.Range.Find;
                findText = "[44]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Seventh conclusion piece, offsets 1530 to 1784, placed in "[44]" after "[22]".
                Val_7_repl = concl7;
                replaceWith = missing;
                find_38.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_39 = worddocSelection.Range.Find;
                Val_7_find = "[45]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // The open-ended eighth conclusion piece is passed to WriteAllButLastPiece, whose
                // result replaces "[45]".
                replaceWith = WriteAllButLastPiece(worddocSelection, "[45]", concl8);
                findText = missing;
                find_39.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_40 = worddocSelection.Range.Find;
                findText = "[46]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // The expert's full name again, this time without the speciality suffix added for
                // "[2]".
                Val_7_repl = act.Expert.FullName;
                replaceWith = missing;
                find_40.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_8 = worddocSelection.Range.Find;
                Val_7_find = "[166]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // act.Reason must be non-null here, because its Text is read directly.
                replaceWith = act.Reason.Text;
                findText = missing;
                find_8.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_2 = worddocSelection.Range.Find;
                findText = "[16]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Repeats the expertise type string already used for the second "[0]" search.
                Val_7_repl = act.ExpTypeString;
                replaceWith = missing;
                find_2.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_9 = worddocSelection.Range.Find;
                Val_7_find = "[47]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // First part of the purpose, at most 255 characters.
                replaceWith = purpose1;
                findText = missing;
                find_9.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_17 = worddocSelection.Range.Find;
                findText = "[48]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // purpose2 is empty whenever the purpose is null or 255 characters or fewer. It
                // still goes through WriteAllButLastPiece, and that method's result replaces
                // "[48]".
                Val_7_repl = WriteAllButLastPiece(worddocSelection, "[48]", purpose2);
                replaceWith = missing;
                find_17.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_41 = worddocSelection.Range.Find;
                Val_7_find = "[17]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // act.OwnerName is written to "[17]" as it stands.
                replaceWith = act.OwnerName;
                findText = missing;
                find_41.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_42 = worddocSelection.Range.Find;
                findText = "[27]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // The director's full name goes into "[27]", which sits between the DopDiag
                // markers in number only.
                Val_7_repl = act.Director.FullName;
                replaceWith = missing;
                find_42.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_43 = worddocSelection.Range.Find;
                Val_7_find = "[34]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // The act's own expertise period, in the same "с … по …" form and date format as
                // the event period in "[6]".
                replaceWith = "с " + act.DateStartExp.ToString("«dd» MMMM yyyyг.") + " по " + act.DateEndExp.ToString("«dd» MMMM yyyyг.");
                findText = missing;
                find_43.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_44 = worddocSelection.Range.Find;
                findText = "[35]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // exp.Doctor is written to "[35]" as it stands.
                Val_7_repl = exp.Doctor;
                replaceWith = missing;
                find_44.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_45 = worddocSelection.Range.Find;
                Val_7_find = "[36]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // First recommendation piece. The following pieces go to the consecutive markers
                // "[37]" to "[42]", and the eighth piece goes to "[43]".
                replaceWith = recom1;
                findText = missing;
                find_45.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_46 = worddocSelection.Range.Find;
                findText = "[37]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Second recommendation piece, offsets 255 to 509.
                Val_7_repl = recom2;
                replaceWith = missing;
                find_46.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_47 = worddocSelection.Range.Find;
                Val_7_find = "[38]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Third recommendation piece, offsets 510 to 764.
                replaceWith = recom3;
                findText = missing;
                find_47.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_48 = worddocSelection.Range.Find;
                findText = "[39]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Fourth recommendation piece, offsets 765 to 1019.
                Val_7_repl = recom4;
                replaceWith = missing;
                find_48.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_49 = worddocSelection.Range.Find;
                Val_7_find = "[40]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Fifth recommendation piece, offsets 1020 to 1274.
                replaceWith = recom5;
                findText = missing;
                find_49.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_50 = worddocSelection.Range.Find;
                findText = "[41]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // Sixth recommendation piece, offsets 1275 to 1529.
                Val_7_repl = recom6;
                replaceWith = missing;
                find_50.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_51 = worddocSelection.Range.Find;
                Val_7_find = "[42]";
                wrap = missing;
                forward = missing;
                matchAllWordForms = missing;
                matchSoundsLike = missing;
                matchWildCards = missing;
                Val_7_repl = missing;
                matchWholeWord = missing;
                matchCase = missing;
                // Seventh recommendation piece, offsets 1530 to 1784.
                replaceWith = recom7;
                findText = missing;
                find_51.Execute(ref Val_7_find, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref replaceWith, ref missing, ref missing, ref missing, ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find find_52 = worddocSelection.Range.Find;
                findText = "[43]";
                matchCase = missing;
                matchWholeWord = missing;
                matchWildCards = missing;
                matchSoundsLike = missing;
                matchAllWordForms = missing;
                forward = missing;
                wrap = missing;
                // This is the last replacement in the method. The open-ended eighth recommendation
                // piece goes through WriteAllButLastPiece, and afterwards control leaves the try
                // block to show Word.
                Val_7_repl = WriteAllButLastPiece(worddocSelection, "[43]", recom8);
                replaceWith = missing;
                find_52.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike, ref matchAllWordForms, ref forward,
ref wrap, ref missing, ref Val_7_repl, ref missing, ref missing, ref missing, ref missing, ref missing);
            }
            catch (Exception ex)
            {
                // A document exists to close only if Documents.Add returned. If the failure came
                // earlier, for example from a missing template, only Quit runs.
                if (worddoc != null)
                    worddoc.Close(ref yes, ref missing, ref missing);
                // Quits the Word instance started at the top of the method, so it does not stay
                // running hidden after a failure.
                wordapp.Quit(ref missing, ref missing, ref missing);
                worddoc = null;
                wordapp = null;
                // The caught exception object is passed on to the caller after the cleanup above.
                throw ex;
            }

            // Reached only when every replacement has run without an exception. Word is shown with
            // the filled, unsaved, untitled document, and saving and closing it are left to the
            // user.
            wordapp.Visible = true;
        }
    }
}
