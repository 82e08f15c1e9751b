/*
 * Fills a Word template for an expert review act of an insured case with data from an act and its
 * expertise, then hands the open document to the user in a visible Word window. Five long texts
 * are cut into pieces of up to 255 characters held in local strings, and each piece replaces its
 * own placeholder tag in the template's first section. The last piece of each text may be longer,
 * so it first goes through WriteAllButLastPiece, which writes the overflow in front of the tag. If
 * any step throws, the new document is closed without saving, Word quits, and the exception goes
 * on to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Microsoft.Office.Interop.Word;
using System.Reflection;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для ActEditing.xaml
    /// </summary>
    public partial class ActEditing : Window
    {
        public void экмп_страхового_случая_230n(Act act, Expertise exp)
        {
            // The penalty calculator is picked by the act's year and month, so the amount written
            // to [10] follows the rules of the act's period.
            IPenaltyCalculator penCalculator = PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month);
            // A new Word instance is started hidden; it becomes visible only at the end, after all
            // replacements have succeeded.
            Microsoft.Office.Interop.Word.Application Word = new Microsoft.Office.Interop.Word.Application();
            // Stays null until the template is opened, so the catch block can tell whether there
            // is a document to close.
            Document document = null;
            // Word's COM methods take optional arguments by reference, so Missing.Value stands for
            // every argument left at its default.
            object missing = System.Reflection.Missing.Value;
            // Passed as the SaveChanges argument of Close in the catch block, so a half-filled
            // document is discarded.
            object readOnly = false;
            try
            {
                // Each sN variable holds one piece of at most 255 characters, because Word's Find
                // replacement text cannot be longer than that; only the last piece of each text may
                // be longer, and it is then written in steps. Pieces that are not used stay as an
                // empty string, so their placeholders are erased instead of being left visible in
                // the document.
                string s1 = "";
                string s2 = "";
                string s3 = "";
                string s4 = "";
                string s5 = "";
                string s6 = "";
                string s7 = "";
                string s8 = "";
                string s9 = "";
                string s10 = "";
                string s11 = "";
                string s12 = "";
                string s13 = "";
                string s14 = "";
                string s15 = "";
                string s16 = "";
                string s17 = "";
                string s18 = "";
                // A null purpose leaves s17 and s18 empty, so [47] and [48] are erased. Only two
                // pieces exist here, and s18 can be of any length. For example, 400 characters
                // gives s17 the first 255 and s18 the other 145.
                if (act.PurposeExp != null)
                {
                    if (act.PurposeExp.Length > 255)
                    {
                        s17 = act.PurposeExp.Substring(0, 255);
                        s18 = act.PurposeExp.Substring(255);
                    }
                    else s17 = act.PurposeExp;
                }
                if (act.Recommendation != null)
                {
                    // Branches are tested from the longest threshold down, and the first true one
                    // sets how many pieces are used. A 600-character text fails every test down to
                    // the one for more than 510. That branch gives s9 characters 0 to 254, s10
                    // characters 255 to 509, and s11 the last 90. A text of exactly 255 falls to
                    // the final else as one piece.
                    if (act.Recommendation.Length > 1530 + 255)
                    {
                        s9 = act.Recommendation.Substring(0, 255);
                        s10 = act.Recommendation.Substring(255, 255);
                        s11 = act.Recommendation.Substring(510, 255);
                        s12 = act.Recommendation.Substring(765, 255);
                        s13 = act.Recommendation.Substring(1020, 255);
                        s14 = act.Recommendation.Substring(1275, 255);
                        s15 = act.Recommendation.Substring(1530, 255);
                        // Only this last piece has no length limit. For a 2100-character text it
                        // holds 315 characters, and WriteAllButLastPiece deals with it at [43].
                        s16 = act.Recommendation.Substring(1785);
                    }
                    else if (act.Recommendation.Length > 1530)
                    {
                        s9 = act.Recommendation.Substring(0, 255);
                        s10 = act.Recommendation.Substring(255, 255);
                        s11 = act.Recommendation.Substring(510, 255);
                        s12 = act.Recommendation.Substring(765, 255);
                        s13 = act.Recommendation.Substring(1020, 255);
                        s14 = act.Recommendation.Substring(1275, 255);
                        s15 = act.Recommendation.Substring(1530);
                    }
                    else if (act.Recommendation.Length > 1275)
                    {
                        s9 = act.Recommendation.Substring(0, 255);
                        s10 = act.Recommendation.Substring(255, 255);
                        s11 = act.Recommendation.Substring(510, 255);
                        s12 = act.Recommendation.Substring(765, 255);
                        s13 = act.Recommendation.Substring(1020, 255);
                        s14 = act.Recommendation.Substring(1275);
                    }
                    else if (act.Recommendation.Length > 1020)
                    {
                        s9 = act.Recommendation.Substring(0, 255);
                        s10 = act.Recommendation.Substring(255, 255);
                        s11 = act.Recommendation.Substring(510, 255);
                        s12 = act.Recommendation.Substring(765, 255);
                        s13 = act.Recommendation.Substring(1020);
                    }
                    else if (act.Recommendation.Length > 765)
                    {
                        s9 = act.Recommendation.Substring(0, 255);
                        s10 = act.Recommendation.Substring(255, 255);
                        s11 = act.Recommendation.Substring(510, 255);
                        s12 = act.Recommendation.Substring(765);
                    }
                    else if (act.Recommendation.Length > 510)
                    {
                        s9 = act.Recommendation.Substring(0, 255);
                        s10 = act.Recommendation.Substring(255, 255);
                        s11 = act.Recommendation.Substring(510);
                    }
                    else if (act.Recommendation.Length > 255)
                    {
                        s9 = act.Recommendation.Substring(0, 255);
                        s10 = act.Recommendation.Substring(255);
                    }
                    else s9 = act.Recommendation;
                }
                if (act.Conclusion != null)
                {
                    // Same split as the recommendation, into s1 to s8. The conclusion's pieces go
                    // to tags [15], [18] to [22], [44] and [45], in that order.
                    if (act.Conclusion.Length > 1530 + 255)
                    {
                        s1 = act.Conclusion.Substring(0, 255);
                        s2 = act.Conclusion.Substring(255, 255);
                        s3 = act.Conclusion.Substring(510, 255);
                        s4 = act.Conclusion.Substring(765, 255);
                        s5 = act.Conclusion.Substring(1020, 255);
                        s6 = act.Conclusion.Substring(1275, 255);
                        s7 = act.Conclusion.Substring(1530, 255);
                        s8 = act.Conclusion.Substring(1785);
                    }
                    else if (act.Conclusion.Length > 1530)
                    {
                        s1 = act.Conclusion.Substring(0, 255);
                        s2 = act.Conclusion.Substring(255, 255);
                        s3 = act.Conclusion.Substring(510, 255);
                        s4 = act.Conclusion.Substring(765, 255);
                        s5 = act.Conclusion.Substring(1020, 255);
                        s6 = act.Conclusion.Substring(1275, 255);
                        s7 = act.Conclusion.Substring(1530);
                    }
                    else if (act.Conclusion.Length > 1275)
                    {
                        s1 = act.Conclusion.Substring(0, 255);
                        s2 = act.Conclusion.Substring(255, 255);
                        s3 = act.Conclusion.Substring(510, 255);
                        s4 = act.Conclusion.Substring(765, 255);
                        s5 = act.Conclusion.Substring(1020, 255);
                        s6 = act.Conclusion.Substring(1275);
                    }
                    else if (act.Conclusion.Length > 1020)
                    {
                        s1 = act.Conclusion.Substring(0, 255);
                        s2 = act.Conclusion.Substring(255, 255);
                        s3 = act.Conclusion.Substring(510, 255);
                        s4 = act.Conclusion.Substring(765, 255);
                        s5 = act.Conclusion.Substring(1020);
                    }
                    else if (act.Conclusion.Length > 765)
                    {
                        s1 = act.Conclusion.Substring(0, 255);
                        s2 = act.Conclusion.Substring(255, 255);
                        s3 = act.Conclusion.Substring(510, 255);
                        s4 = act.Conclusion.Substring(765);
                    }
                    else if (act.Conclusion.Length > 510)
                    {
                        s1 = act.Conclusion.Substring(0, 255);
                        s2 = act.Conclusion.Substring(255, 255);
                        s3 = act.Conclusion.Substring(510);
                    }
                    else if (act.Conclusion.Length > 255)
                    {
                        s1 = act.Conclusion.Substring(0, 255);
                        s2 = act.Conclusion.Substring(255);
                    }
                    else s1 = act.Conclusion;
                }

                // The main diagnosis uses s19 to s23 in five pieces, and the additional diagnosis
                // uses s24 to s29 in six. Pieces left empty erase their tags.
                string s19 = "";
                string s20 = "";
                string s21 = "";
                string s22 = "";
                string s23 = "";
                string s24 = "";
                string s25 = "";
                string s26 = "";
                string s27 = "";
                string s28 = "";
                string s29 = "";
                if (exp.OsnDiag != null)
                {
                    // With more than 1020 characters the rest from 1020 on goes to s23, whatever
                    // its length, and its overflow is written at [33].
                    if (exp.OsnDiag.Length > 1020)
                    {
                        s19 = exp.OsnDiag.Substring(0, 255);
                        s20 = exp.OsnDiag.Substring(255, 255);
                        s21 = exp.OsnDiag.Substring(510, 255);
                        s22 = exp.OsnDiag.Substring(765, 255);
                        s23 = exp.OsnDiag.Substring(1020);
                    }
                    else if (exp.OsnDiag.Length > 765)
                    {
                        s19 = exp.OsnDiag.Substring(0, 255);
                        s20 = exp.OsnDiag.Substring(255, 255);
                        s21 = exp.OsnDiag.Substring(510, 255);
                        s22 = exp.OsnDiag.Substring(765);
                    }
                    else if (exp.OsnDiag.Length > 510)
                    {
                        s19 = exp.OsnDiag.Substring(0, 255);
                        s20 = exp.OsnDiag.Substring(255, 255);
                        s21 = exp.OsnDiag.Substring(510);
                    }
                    else if (exp.OsnDiag.Length > 255)
                    {
                        s19 = exp.OsnDiag.Substring(0, 255);
                        s20 = exp.OsnDiag.Substring(255);
                    }
                    else s19 = exp.OsnDiag;
                }
                if (exp.DopDiag != null)
                {
                    // With more than 1275 characters the rest from 1275 on goes to s29 and is
                    // handled at [30].
                    if (exp.DopDiag.Length > 1275)
                    {
                        s24 = exp.DopDiag.Substring(0, 255);
                        s25 = exp.DopDiag.Substring(255, 255);
                        s26 = exp.DopDiag.Substring(510, 255);
                        s27 = exp.DopDiag.Substring(765, 255);
                        s28 = exp.DopDiag.Substring(1020, 255);
                        s29 = exp.DopDiag.Substring(1275);
                    }
                    else if (exp.DopDiag.Length > 1020)
                    {
                        s24 = exp.DopDiag.Substring(0, 255);
                        s25 = exp.DopDiag.Substring(255, 255);
                        s26 = exp.DopDiag.Substring(510, 255);
                        s27 = exp.DopDiag.Substring(765, 255);
                        s28 = exp.DopDiag.Substring(1020);
                    }
                    else if (exp.DopDiag.Length > 765)
                    {
                        s24 = exp.DopDiag.Substring(0, 255);
                        s25 = exp.DopDiag.Substring(255, 255);
                        s26 = exp.DopDiag.Substring(510, 255);
                        s27 = exp.DopDiag.Substring(765);
                    }
                    else if (exp.DopDiag.Length > 510)
                    {
                        s24 = exp.DopDiag.Substring(0, 255);
                        s25 = exp.DopDiag.Substring(255, 255);
                        s26 = exp.DopDiag.Substring(510);
                    }
                    else if (exp.DopDiag.Length > 255)
                    {
                        s24 = exp.DopDiag.Substring(0, 255);
                        s25 = exp.DopDiag.Substring(255);
                    }
                    else s24 = exp.DopDiag;
                }

                // The path is built from the process's current directory, not from the
                // executable's folder, so the template must be found under Templates in whatever
                // directory the process runs from.
                object tpl = Environment.CurrentDirectory + "\\Templates\\Приложение5_230n.dot";
                // Documents.Add creates a new unsaved document based on the .dot template, so the
                // template file itself is not changed.
                document = Word.Documents.Add(ref tpl, ref missing, ref missing, ref missing);

                // Only the range of the first section is searched, so every tag must lie in that
                // section to be filled.
                Microsoft.Office.Interop.Word.Section s = document.Sections[1];
                // This call and the next both search for [0]. The first call takes the act number
                // and the second the expertise type. Swapping the two lines swaps which value
                // lands at each place.
                s.Range.Find.Execute(FindText: "[0]", ReplaceWith: act.ActNumber);
                s.Range.Find.Execute(FindText: "[0]", ReplaceWith: act.ExpTypeString);
                // The guillemets and the letter г are not format specifiers, so they are copied as
                // literal text. The month name comes from the current culture.
                s.Range.Find.Execute(FindText: "[1]", ReplaceWith: act.DateStarts.ToString("«dd» MMMM yyyyг"));
                // The speciality is appended only when it is longer than one character, so an
                // empty or one-letter value leaves just the expert's name.
                s.Range.Find.Execute(FindText: "[2]", ReplaceWith: act.Expert.FullName + (act.Expert.Speciality.Length > 1 ? " по специальности " + act.Expert.Speciality : ""));
                s.Range.Find.Execute(FindText: "[3]", ReplaceWith: exp.Event.PolicyNumber);
                s.Range.Find.Execute(FindText: "[4]", ReplaceWith: act.MedOrg.Name);
                s.Range.Find.Execute(FindText: "[5]", ReplaceWith: act.MTypeString);
                s.Range.Find.Execute(FindText: "[6]", ReplaceWith:
                "с " + exp.Event.StartDate.ToString("«dd» MMMM yyyyг.") + " по " + exp.Event.EndDate.ToString("«dd» MMMM yyyyг."));
                s.Range.Find.Execute(FindText: "[7]", ReplaceWith: exp.Sanction.Code);
                s.Range.Find.Execute(FindText: "[8]", ReplaceWith: exp.Event.fp_tp);
                s.Range.Find.Execute(FindText: "[9]", ReplaceWith: exp.nfp_tp);
                // The calculated penalty is scaled by exp.fine as a percentage, and "00.00" pads
                // to at least two integer digits. For example, a result of 7.5 is written as
                // 07.50.
                s.Range.Find.Execute(FindText: "[10]", ReplaceWith: (penCalculator.CalculatePenalty(act) * exp.fine / 100).ToString("00.00"));
                s.Range.Find.Execute(FindText: "[11]", ReplaceWith: act.MedDoc.MedDocName + ", " + exp.Event.DocNumber);
                s.Range.Find.Execute(FindText: "[12]", ReplaceWith: act.DopDoc);
                // The trailing space keeps the diagnosis apart from any text that directly follows
                // the tag in the template.
                s.Range.Find.Execute(FindText: "[13]", ReplaceWith: exp.Event.Diag + " ");
                s.Range.Find.Execute(FindText: "[23]", ReplaceWith: s19);
                s.Range.Find.Execute(FindText: "[24]", ReplaceWith: s20);
                s.Range.Find.Execute(FindText: "[31]", ReplaceWith: s21);
                s.Range.Find.Execute(FindText: "[32]", ReplaceWith: s22);
                // The argument is evaluated before Execute runs. Any overflow of s23 is therefore
                // written in front of [33] first, and this call then replaces the remaining tag
                // with the returned last piece.
                s.Range.Find.Execute(FindText: "[33]", ReplaceWith: WriteAllButLastPiece(s, "[33]", s23));
                s.Range.Find.Execute(FindText: "[14]", ReplaceWith: s24);
                s.Range.Find.Execute(FindText: "[25]", ReplaceWith: s25);
                s.Range.Find.Execute(FindText: "[26]", ReplaceWith: s26);
                s.Range.Find.Execute(FindText: "[28]", ReplaceWith: s27);
                s.Range.Find.Execute(FindText: "[29]", ReplaceWith: s28);
                // Handled the same way as [33], for the last piece of the additional diagnosis.
                s.Range.Find.Execute(FindText: "[30]", ReplaceWith: WriteAllButLastPiece(s, "[30]", s29));
                // The conclusion's pieces must replace their tags in reading order, so each piece
                // lands after the previous one in the template.
                s.Range.Find.Execute(FindText: "[15]", ReplaceWith: s1);
                s.Range.Find.Execute(FindText: "[18]", ReplaceWith: s2);
                s.Range.Find.Execute(FindText: "[19]", ReplaceWith: s3);
                s.Range.Find.Execute(FindText: "[20]", ReplaceWith: s4);
                s.Range.Find.Execute(FindText: "[21]", ReplaceWith: s5);
                s.Range.Find.Execute(FindText: "[22]", ReplaceWith: s6);
                s.Range.Find.Execute(FindText: "[44]", ReplaceWith: s7);
                // If s8 is longer than 255 characters, it is written in steps in front of [45]
                // before the final piece replaces the tag.
                s.Range.Find.Execute(FindText: "[45]", ReplaceWith: WriteAllButLastPiece(s, "[45]", s8));
                s.Range.Find.Execute(FindText: "[46]", ReplaceWith: act.Expert.FullName);
                // The reason text follows the expertise type after a comma, with a trailing space
                // kept after it.
                s.Range.Find.Execute(FindText: "[16]", ReplaceWith: act.ExpTypeString + ", " + act.Reason.Text + " ");
                s.Range.Find.Execute(FindText: "[47]", ReplaceWith: s17);
                // The last purpose piece goes through the helper because s18 has no length limit.
                s.Range.Find.Execute(FindText: "[48]", ReplaceWith: WriteAllButLastPiece(s, "[48]", s18));
                s.Range.Find.Execute(FindText: "[17]", ReplaceWith: act.OwnerName);
                s.Range.Find.Execute(FindText: "[27]", ReplaceWith: act.Director.FullName);
                // The review period uses the same literal-guillemet date format as [6], filled
                // from the act's own start and end dates.
                s.Range.Find.Execute(FindText: "[34]", ReplaceWith: "с " + act.DateStartExp.ToString("«dd» MMMM yyyyг.") + " по " + act.DateEndExp.ToString("«dd» MMMM yyyyг."));
                s.Range.Find.Execute(FindText: "[35]", ReplaceWith: exp.Doctor);
                // The recommendation's pieces s9 to s16 go to [36] to [43] in order, so the text
                // reads on across consecutive tags.
                s.Range.Find.Execute(FindText: "[36]", ReplaceWith: s9);
                s.Range.Find.Execute(FindText: "[37]", ReplaceWith: s10);
                s.Range.Find.Execute(FindText: "[38]", ReplaceWith: s11);
                s.Range.Find.Execute(FindText: "[39]", ReplaceWith: s12);
                s.Range.Find.Execute(FindText: "[40]", ReplaceWith: s13);
                s.Range.Find.Execute(FindText: "[41]", ReplaceWith: s14);
                s.Range.Find.Execute(FindText: "[42]", ReplaceWith: s15);
                // A long s16 is written out in steps here, like the other final pieces.
                s.Range.Find.Execute(FindText: "[43]", ReplaceWith: WriteAllButLastPiece(s, "[43]", s16));

            } catch (Exception e)
            {
                // The document exists only if the failure came after Documents.Add. Before that
                // there is nothing to close, and only Word has to quit.
                if (document != null)
                    document.Close(ref readOnly, ref missing, ref missing);
                // Without Quit, the hidden Word process started above would keep running with no
                // window for the user to close it.
                Word.Quit(ref missing, ref missing, ref missing);
                document = null;
                Word = null;
                // The caller receives the original exception after cleanup, so the failure is not
                // swallowed.
                throw e;
            }
            // Reached only when every replacement succeeded. Word is left running with the filled,
            // unsaved document for the user to check and save.
            Word.Visible = true;
        }

        /// <summary>
        /// Word's Find takes at most 255 characters of replacement text. A longer text is written
        /// in front of the placeholder tag piece by piece, the tag staying behind each piece, and
        /// the last piece, which fits, is returned for the caller's own replacement of the tag.
        /// </summary>
        private static string WriteAllButLastPiece(Microsoft.Office.Interop.Word.Section s, string tag, string text)
        {
            // Each step moves 255 minus the tag length characters, so the written piece plus the
            // tag that follows it is exactly 255 characters. For the four-character tag "[43]" and
            // a 315-character text, one step writes 251 characters followed by "[43]", and the
            // loop ends with 64 characters left.
            while (text.Length > 255)
            {
                // The replacement puts the tag back after the piece. The next step, or the
                // caller's final replacement, then continues right after the text already written,
                // keeping the original order.
                s.Range.Find.Execute(FindText: tag, ReplaceWith: text.Substring(0, 255 - tag.Length) + tag);
                // The remainder starts just after the characters already written, so no character
                // is repeated or skipped.
                text = text.Substring(255 - tag.Length);
            }
            // The remainder is at most 255 characters and fits in the caller's replacement. An
            // empty text skips the loop and comes back empty, which erases the tag.
            return text;
        }
    }
}
