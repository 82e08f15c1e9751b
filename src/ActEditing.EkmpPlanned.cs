/*
 * Fills a Word template with the fields of one act and shows the result in a visible Word window.
 * The method starts Word and creates a document from the template. It waits until the first
 * section can be read, then splits the long purpose, conclusion and recommendation texts into
 * chunks of at most 255 characters. Each bracketed placeholder in that section is replaced through
 * a find-and-replace call. It then fills one row per expertise in the first table and one row per
 * commented expertise in the second. On any failure Word is closed before the exception goes on;
 * on success Word is left open and the unsaved document is handed to the user.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using Microsoft.Office.Interop.Word;

namespace ActsExpertise
{
    public partial class ActEditing : System.Windows.Window
    {
        #region private methods

        /// <summary>
        /// Builds the document for one act and returns nothing. The finished document is neither
        /// saved nor closed here, so it is left to the user once Word becomes visible at the end.
        /// The act must carry Expert, Reason, MedOrg, Director and Expertises, because their
        /// members are read without any null checks.
        /// </summary>
        public void экмп_плановый(Act act)
        {
            // The calculator is chosen once by the act's Year and Month and then reused both for
            // placeholder [14] and for column 9 of every row in the first table.
            var penaltyCalculator = PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month);
            // Word Задачи
            Microsoft.Office.Interop.Word._Application winword = new Microsoft.Office.Interop.Word.Application();
            // Stays null until the document is created, so the catch block can tell whether a
            // document exists to close.
            Microsoft.Office.Interop.Word._Document worddoc = null;
            // Passed by reference wherever a Word call has optional arguments, which leaves those
            // arguments at Word's own defaults.
            object missing = System.Reflection.Missing.Value;
            // Passed as the first argument of Close in the catch block, so a half-filled document
            // is discarded without saving.
            object readOnly = false;
            try
            {
                // The path is built from the process's current directory rather than from the
                // executable's folder, so the Templates folder must sit under whatever directory
                // the program was started from.
                object objTemplate = Environment.CurrentDirectory + @"\Templates\Приложение5.dot";
                // Documents.Add with a template path creates a new, untitled document based on the
                // template and leaves the template file unchanged.
                worddoc = winword.Documents.Add(objTemplate);
                // Every placeholder search below runs over this section's range, so only text
                // inside the first section is replaced.
                Section section = null;
                Boolean retry;
                // Keeps trying to read the first section for as long as Word raises a
                // COMException, so the steps below run only once the new document answers. The
                // loop has no attempt limit.
                do
                {
                    try
                    {
                        //Задержка
                        section = worddoc.Sections[1];
                        // The pause comes only after a successful read, because a failed read
                        // jumps straight to the catch block and the loop tries again without
                        // waiting.
                        System.Threading.Thread.Sleep(100);
                        retry = false;
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        // Only COM errors cause a retry; any other exception leaves the loop and
                        // reaches the outer catch block.
                        retry = true;
                    }
                } while (retry);

                // Chunk variables start empty, so every placeholder the text does not reach is
                // replaced with an empty string rather than left in the document.
                var concl7 = "";
                var concl8 = "";
                var concl1 = "";
                var concl2 = "";
                var concl3 = "";
                var concl4 = "";
                var concl5 = "";
                var concl6 = "";
                // The purpose text is split into two parts only: a head of at most 255 characters
                // and an unbounded tail.
                var purpose1 = "";
                var purpose2 = "";
                // When PurposeExp is null, both parts stay empty and placeholders [16] and [37]
                // are cleared.
                if (act.PurposeExp != null)
                {
                    // For example, a 300-character purpose gives purpose1 as characters 0 to 254
                    // and purpose2 as the remaining 45 characters. At exactly 255 characters the
                    // whole text goes to purpose1.
                    if (act.PurposeExp.Length > 255)
                    {
                        purpose1 = act.PurposeExp.Substring(0, 255);
                        purpose2 = act.PurposeExp.Substring(255);
                    }
                    else purpose1 = act.PurposeExp;
                }
                // The conclusion is cut into consecutive 255-character chunks. The branch is
                // chosen by length, and every chunk except the last one used takes exactly 255
                // characters.
                if (act.Conclusion != null)
                {
                    // Only this branch can leave a tail longer than 255 characters in concl8,
                    // since it takes everything from offset 1785 onward. For example, a
                    // 2000-character conclusion gives seven full chunks plus a 215-character
                    // concl8.
                    if (act.Conclusion.Length > 1785)
                    {
                        concl1 = act.Conclusion.Substring(0, 255);
                        concl2 = act.Conclusion.Substring(255, 255);
                        concl3 = act.Conclusion.Substring(510, 255);
                        concl4 = act.Conclusion.Substring(765, 255);
                        concl5 = act.Conclusion.Substring(1020, 255);
                        concl6 = act.Conclusion.Substring(1275, 255);
                        // The seventh and eighth conclusion chunks, concl7 and concl8,
                        // fill placeholders [28] and [29]. The 1785 threshold, which is 7 × 255,
                        // must stay in step with the number of placeholders in the template.
                        concl7 = act.Conclusion.Substring(1530, 255);
                        // This tail is not passed to Find directly. It goes through
                        // WriteAllButLastPiece together with placeholder [29].
                        concl8 = act.Conclusion.Substring(1785);
                    }
                    else if (act.Conclusion.Length > 1530)
                    {
                        // Lengths 1531 to 1785 land here. Six full chunks are taken, and the
                        // remainder, which is 1 to 255 characters, goes into concl7, so concl8
                        // stays empty.
                        concl1 = act.Conclusion.Substring(0, 255);
                        concl2 = act.Conclusion.Substring(255, 255);
                        concl3 = act.Conclusion.Substring(510, 255);
                        concl4 = act.Conclusion.Substring(765, 255);
                        concl5 = act.Conclusion.Substring(1020, 255);
                        concl6 = act.Conclusion.Substring(1275, 255);
                        concl7 = act.Conclusion.Substring(1530);
                    }
                    else if (act.Conclusion.Length > 1275)
                    {
                        concl1 = act.Conclusion.Substring(0, 255);
                        concl2 = act.Conclusion.Substring(255, 255);
                        concl3 = act.Conclusion.Substring(510, 255);
                        concl4 = act.Conclusion.Substring(765, 255);
                        concl5 = act.Conclusion.Substring(1020, 255);
                        // The starting offsets 0, 255, 510, 765, 1020 and 1275 are multiples of
                        // 255. Each branch checks the length against the starting offset of the
                        // last chunk it fills.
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
                        // For example, a 600-character conclusion lands here: concl1 is characters
                        // 0 to 254, concl2 is 255 to 509, and concl3 is the last 90 characters.
                        // concl4 through concl8 stay empty.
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
                        // This covers lengths 0 to 255, so even an empty conclusion is handled
                        // without calling Substring.
                        concl1 = act.Conclusion;
                    }
                }

                // The recommendation is split exactly like the conclusion, with the same
                // thresholds and offsets. It fills placeholders [21] and [30] to [36] instead.
                var reco1 = "";
                var reco2 = "";
                var reco3 = "";
                var reco4 = "";
                var reco5 = "";
                var reco6 = "";
                var reco7 = "";
                var reco8 = "";
                // A null recommendation leaves all eight chunks empty, so every recommendation
                // placeholder is cleared.
                if (act.Recommendation != null)
                {
                    // As with concl8, only this branch can produce a reco8 longer than 255
                    // characters. That tail is later routed through WriteAllButLastPiece with
                    // placeholder [36].
                    if (act.Recommendation.Length > 1785)
                    {
                        reco1 = act.Recommendation.Substring(0, 255);
                        reco2 = act.Recommendation.Substring(255, 255);
                        reco3 = act.Recommendation.Substring(510, 255);
                        reco4 = act.Recommendation.Substring(765, 255);
                        reco5 = act.Recommendation.Substring(1020, 255);
                        reco6 = act.Recommendation.Substring(1275, 255);
                        reco7 = act.Recommendation.Substring(1530, 255);
                        reco8 = act.Recommendation.Substring(1785);
                    }
                    else if (act.Recommendation.Length > 1530)
                    {
                        reco1 = act.Recommendation.Substring(0, 255);
                        reco2 = act.Recommendation.Substring(255, 255);
                        reco3 = act.Recommendation.Substring(510, 255);
                        reco4 = act.Recommendation.Substring(765, 255);
                        reco5 = act.Recommendation.Substring(1020, 255);
                        reco6 = act.Recommendation.Substring(1275, 255);
                        reco7 = act.Recommendation.Substring(1530);
                    }
                    else if (act.Recommendation.Length > 1275)
                    {
                        reco1 = act.Recommendation.Substring(0, 255);
                        reco2 = act.Recommendation.Substring(255, 255);
                        reco3 = act.Recommendation.Substring(510, 255);
                        reco4 = act.Recommendation.Substring(765, 255);
                        reco5 = act.Recommendation.Substring(1020, 255);
                        reco6 = act.Recommendation.Substring(1275);
                    }
                    else if (act.Recommendation.Length > 1020)
                    {
                        reco1 = act.Recommendation.Substring(0, 255);
                        reco2 = act.Recommendation.Substring(255, 255);
                        reco3 = act.Recommendation.Substring(510, 255);
                        reco4 = act.Recommendation.Substring(765, 255);
                        reco5 = act.Recommendation.Substring(1020);
                    }
                    else if (act.Recommendation.Length > 765)
                    {
                        reco1 = act.Recommendation.Substring(0, 255);
                        reco2 = act.Recommendation.Substring(255, 255);
                        reco3 = act.Recommendation.Substring(510, 255);
                        reco4 = act.Recommendation.Substring(765);
                    }
                    else if (act.Recommendation.Length > 510)
                    {
                        reco1 = act.Recommendation.Substring(0, 255);
                        reco2 = act.Recommendation.Substring(255, 255);
                        reco3 = act.Recommendation.Substring(510);
                    }
                    else if (act.Recommendation.Length > 255)
                    {
                        reco1 = act.Recommendation.Substring(0, 255);
                        reco2 = act.Recommendation.Substring(255);
                    }
                    else
                    {
                        // Lengths up to and including 255 fit into the first chunk as they are.
                        reco1 = act.Recommendation;
                    }
                }

                // Every replacement block follows the same pattern. A fresh Find object is taken
                // from the section's range, and Execute receives only the literal placeholder text
                // and the replacement value. All other options are left as Type.Missing, so Word
                // applies its defaults for case, wildcards, direction, wrapping and replace mode.
                Microsoft.Office.Interop.Word.Find wordfindstr00 = section.Range.Find;
                object FindText00 = "[20]";
                // An ExpTypeId of 3 selects the first wording. Any other value, including values
                // other than the known types, selects the second wording.
                object replacementText00 = act.ExpTypeId == 3 ? "плановой" : "целевой";
                object missing00 = System.Type.Missing;
                wordfindstr00.Execute(ref FindText00, ref missing00, ref missing00, ref missing00, ref missing00, ref missing00, ref missing00, ref missing00, ref missing00, ref replacementText00, ref missing00, ref missing00, ref missing00, ref missing00, ref missing00);
                Microsoft.Office.Interop.Word.Find wordfindstr11 = section.Range.Find;
                object FindText11 = "[0]";
                // Replacement values are passed as object, so non-string values such as counts and
                // sums are handed to Word as they are, without being formatted here.
                object replacementText11 = act.ActNumber;
                object missing11 = System.Type.Missing;
                wordfindstr11.Execute(ref FindText11, ref missing11, ref missing11, ref missing11, ref missing11, ref missing11, ref missing11, ref missing11, ref missing11, ref replacementText11, ref missing11, ref missing11, ref missing11, ref missing11, ref missing11);
                Microsoft.Office.Interop.Word.Find wordfindstr12 = section.Range.Find;
                object FindText12 = "[1]";
                // The start date is written with guillemets around the day, a full month name from
                // the current culture and the year followed by "г". Unlike the other dates here,
                // it has no trailing period.
                object replacementText12 = act.DateStarts.ToString("«dd» MMMM yyyyг");
                object missing12 = System.Type.Missing;
                wordfindstr12.Execute(ref FindText12, ref missing12, ref missing12, ref missing12, ref missing12, ref missing12, ref missing12, ref missing12, ref missing12, ref replacementText12, ref missing12, ref missing12, ref missing12, ref missing12, ref missing12);
                Microsoft.Office.Interop.Word.Find wordfindstr13 = section.Range.Find;
                object FindText13 = "[2]";
                object replacementText13 = act.OwnerName;
                object missing13 = System.Type.Missing;
                wordfindstr13.Execute(ref FindText13, ref missing13, ref missing13, ref missing13, ref missing13, ref missing13, ref missing13, ref missing13, ref missing13, ref replacementText13, ref missing13, ref missing13, ref missing13, ref missing13, ref missing13);
                Microsoft.Office.Interop.Word.Find wordfindstr14 = section.Range.Find;
                object FindText14 = "[3]";
                // Expert is dereferenced directly, so an act without an expert raises a
                // NullReferenceException, which the catch block below handles by closing Word.
                object replacementText14 = act.Expert.FullName;
                object missing14 = System.Type.Missing;
                wordfindstr14.Execute(ref FindText14, ref missing14, ref missing14, ref missing14, ref missing14, ref missing14, ref missing14, ref missing14, ref missing14, ref replacementText14, ref missing14, ref missing14, ref missing14, ref missing14, ref missing14);
                Microsoft.Office.Interop.Word.Find wordfindstr15 = section.Range.Find;
                object FindText15 = "[4]";
                object replacementText15 = act.Expert.Speciality;
                object missing15 = System.Type.Missing;
                wordfindstr15.Execute(ref FindText15, ref missing15, ref missing15, ref missing15, ref missing15, ref missing15, ref missing15, ref missing15, ref missing15, ref replacementText15, ref missing15, ref missing15, ref missing15, ref missing15, ref missing15);
                Microsoft.Office.Interop.Word.Find wordfindstr16 = section.Range.Find;
                object FindText16 = "[5]";
                object replacementText16 = act.Reason.Text;
                object missing16 = System.Type.Missing;
                wordfindstr16.Execute(ref FindText16, ref missing16, ref missing16, ref missing16, ref missing16, ref missing16, ref missing16, ref missing16, ref missing16, ref replacementText16, ref missing16, ref missing16, ref missing16, ref missing16, ref missing16);
                Microsoft.Office.Interop.Word.Find wordfindstr17 = section.Range.Find;
                object FindText17 = "[6]";
                // The organisation's name and address are joined with a comma and a space into a
                // single replacement.
                object replacementText17 = act.MedOrg.Name + ", " + act.MedOrg.Address;
                object missing17 = System.Type.Missing;
                wordfindstr17.Execute(ref FindText17, ref missing17, ref missing17, ref missing17, ref missing17, ref missing17, ref missing17, ref missing17, ref missing17, ref replacementText17, ref missing17, ref missing17, ref missing17, ref missing17, ref missing17);
                Microsoft.Office.Interop.Word.Find wordfindstr18 = section.Range.Find;
                object FindText18 = "[7]";
                // The period runs from the first day of Year/Month to the last day of
                // YearEnd/MonthEnd. DaysInMonth picks the real month length, so for example
                // YearEnd 2024 and MonthEnd 2 end on 29 February. An invalid month value makes the
                // DateTime constructor throw.
                object replacementText18 = "с " + (new DateTime((int)act.Year, (int)act.Month, 1)).ToString("«dd» MMMM yyyyг.") + " по " + (new DateTime((int)act.YearEnd, (int)act.MonthEnd, DateTime.DaysInMonth((int)act.YearEnd, (int)act.MonthEnd))).ToString("«dd» MMMM yyyyг.");
                object missing18 = System.Type.Missing;
                wordfindstr18.Execute(ref FindText18, ref missing18, ref missing18, ref missing18, ref missing18, ref missing18, ref missing18, ref missing18, ref missing18, ref replacementText18, ref missing18, ref missing18, ref missing18, ref missing18, ref missing18);
                Microsoft.Office.Interop.Word.Find wordfindstr19 = section.Range.Find;
                object FindText19 = "[8]";
                // The count written here is the number of expertises on the act. It is also the
                // number of rows the first table receives below.
                object replacementText19 = act.Expertises.Count;
                object missing19 = System.Type.Missing;
                wordfindstr19.Execute(ref FindText19, ref missing19, ref missing19, ref missing19, ref missing19, ref missing19, ref missing19, ref missing19, ref missing19, ref replacementText19, ref missing19, ref missing19, ref missing19, ref missing19, ref missing19);
                Microsoft.Office.Interop.Word.Find wordfindstr20 = section.Range.Find;
                object FindText20 = "[9]";
                // Placeholders [9] and [11] both receive dcount, and [10] and [12] both receive
                // dpercent, so the template shows each of these values twice.
                object replacementText20 = act.dcount;
                object missing20 = System.Type.Missing;
                wordfindstr20.Execute(ref FindText20, ref missing20, ref missing20, ref missing20, ref missing20, ref missing20, ref missing20, ref missing20, ref missing20, ref replacementText20, ref missing20, ref missing20, ref missing20, ref missing20, ref missing20);
                Microsoft.Office.Interop.Word.Find wordfindstr21 = section.Range.Find;
                object FindText21 = "[10]";
                object replacementText21 = act.dpercent;
                object missing21 = System.Type.Missing;
                wordfindstr21.Execute(ref FindText21, ref missing21, ref missing21, ref missing21, ref missing21, ref missing21, ref missing21, ref missing21, ref missing21, ref replacementText21, ref missing21, ref missing21, ref missing21, ref missing21, ref missing21);
                Microsoft.Office.Interop.Word.Find wordfindstr22 = section.Range.Find;
                object FindText22 = "[11]";
                object replacementText22 = act.dcount;
                object missing22 = System.Type.Missing;
                wordfindstr22.Execute(ref FindText22, ref missing22, ref missing22, ref missing22, ref missing22, ref missing22, ref missing22, ref missing22, ref missing22, ref replacementText22, ref missing22, ref missing22, ref missing22, ref missing22, ref missing22);
                Microsoft.Office.Interop.Word.Find wordfindstr23 = section.Range.Find;
                object FindText23 = "[12]";
                object replacementText23 = act.dpercent;
                object missing23 = System.Type.Missing;
                wordfindstr23.Execute(ref FindText23, ref missing23, ref missing23, ref missing23, ref missing23, ref missing23, ref missing23, ref missing23, ref missing23, ref replacementText23, ref missing23, ref missing23, ref missing23, ref missing23, ref missing23);
                Microsoft.Office.Interop.Word.Find wordfindstr24 = section.Range.Find;
                object FindText24 = "[13]";
                object replacementText24 = act.nfpsum;
                object missing24 = System.Type.Missing;
                wordfindstr24.Execute(ref FindText24, ref missing24, ref missing24, ref missing24, ref missing24, ref missing24, ref missing24, ref missing24, ref missing24, ref replacementText24, ref missing24, ref missing24, ref missing24, ref missing24, ref missing24);
                Microsoft.Office.Interop.Word.Find wordfindstr25 = section.Range.Find;
                object FindText25 = "[14]";
                // The sum is fsum multiplied by the calculator's result for this act and formatted
                // with "00.00". That format gives at least two integer digits and exactly two
                // decimals, so for example 5.678 becomes "05.68".
                object replacementText25 = (act.fsum * penaltyCalculator.CalculatePenalty(act)).ToString("00.00");
                object missing25 = System.Type.Missing;
                wordfindstr25.Execute(ref FindText25, ref missing25, ref missing25, ref missing25, ref missing25, ref missing25, ref missing25, ref missing25, ref missing25, ref replacementText25, ref missing25, ref missing25, ref missing25, ref missing25, ref missing25);
                Microsoft.Office.Interop.Word.Find wordfindstr26 = section.Range.Find;
                object FindText26 = "[15]";
                object replacementText26 = act.MTypeString;
                object missing26 = System.Type.Missing;
                wordfindstr26.Execute(ref FindText26, ref missing26, ref missing26, ref missing26, ref missing26, ref missing26, ref missing26, ref missing26, ref missing26, ref replacementText26, ref missing26, ref missing26, ref missing26, ref missing26, ref missing26);
                Microsoft.Office.Interop.Word.Find wordfindstr27 = section.Range.Find;
                object FindText27 = "[16]";
                // Placeholder [16] holds the first part of the purpose, which is at most 255
                // characters.
                object replacementText27 = purpose1;
                object missing27 = System.Type.Missing;
                wordfindstr27.Execute(ref FindText27, ref missing27, ref missing27, ref missing27, ref missing27, ref missing27, ref missing27, ref missing27, ref missing27, ref replacementText27, ref missing27, ref missing27, ref missing27, ref missing27, ref missing27);
                Microsoft.Office.Interop.Word.Find wordfindstr28 = section.Range.Find;
                object FindText28 = "[37]";
                // WriteAllButLastPiece is called with the section, the placeholder and the purpose
                // tail before this Find runs, and its return value becomes the replacement text
                // for [37]. The same pattern is used for [29] and [36].
                object replacementText28 = WriteAllButLastPiece(section, "[37]", purpose2);
                object missing28 = System.Type.Missing;
                wordfindstr28.Execute(ref FindText28, ref missing28, ref missing28, ref missing28, ref missing28, ref missing28, ref missing28, ref missing28, ref missing28, ref replacementText28, ref missing28, ref missing28, ref missing28, ref missing28, ref missing28);
                Microsoft.Office.Interop.Word.Find wordfindstr29 = section.Range.Find;
                object FindText29 = "[17]";
                // The expertise start and end dates use the same pattern as the period, with the
                // day in guillemets and a trailing "г.".
                object replacementText29 = act.DateStartExp.ToString("«dd» MMMM yyyyг.");
                object missing29 = System.Type.Missing;
                wordfindstr29.Execute(ref FindText29, ref missing29, ref missing29, ref missing29, ref missing29, ref missing29, ref missing29, ref missing29, ref missing29, ref replacementText29, ref missing29, ref missing29, ref missing29, ref missing29, ref missing29);
                Microsoft.Office.Interop.Word.Find wordfindstr30 = section.Range.Find;
                object FindText30 = "[18]";
                object replacementText30 = act.DateEndExp.ToString("«dd» MMMM yyyyг.");
                object missing30 = System.Type.Missing;
                wordfindstr30.Execute(ref FindText30, ref missing30, ref missing30, ref missing30, ref missing30, ref missing30, ref missing30, ref missing30, ref missing30, ref replacementText30, ref missing30, ref missing30, ref missing30, ref missing30, ref missing30);

                Microsoft.Office.Interop.Word.Find wordfindstr31 = section.Range.Find;
                object FindText31 = "[19]";
                // The conclusion chunks go, in order, into [19] and then [23] to [29]. A
                // maintainer changing the template must keep this mapping, or the text will read
                // out of order.
                object replacementText31 = concl1;
                object missing31 = System.Type.Missing;
                wordfindstr31.Execute(ref FindText31, ref missing31, ref missing31, ref missing31, ref missing31, ref missing31, ref missing31, ref missing31, ref missing31, ref replacementText31, ref missing31, ref missing31, ref missing31, ref missing31, ref missing31);
                Microsoft.Office.Interop.Word.Find wordfindstr35 = section.Range.Find;
                object FindText35 = "[23]";
                object replacementText35 = concl2;
                object missing35 = System.Type.Missing;
                wordfindstr35.Execute(ref FindText35, ref missing35, ref missing35, ref missing35, ref missing35, ref missing35, ref missing35, ref missing35, ref missing35, ref replacementText35, ref missing35, ref missing35, ref missing35, ref missing35, ref missing35);
                Microsoft.Office.Interop.Word.Find wordfindstr36 = section.Range.Find;
                object FindText36 = "[24]";
                object replacementText36 = concl3;
                object missing36 = System.Type.Missing;
                wordfindstr36.Execute(ref FindText36, ref missing36, ref missing36, ref missing36, ref missing36, ref missing36, ref missing36, ref missing36, ref missing36, ref replacementText36, ref missing36, ref missing36, ref missing36, ref missing36, ref missing36);
                Microsoft.Office.Interop.Word.Find wordfindstr37 = section.Range.Find;
                object FindText37 = "[25]";
                object replacementText37 = concl4;
                object missing37 = System.Type.Missing;
                wordfindstr37.Execute(ref FindText37, ref missing37, ref missing37, ref missing37, ref missing37, ref missing37, ref missing37, ref missing37, ref missing37, ref replacementText37, ref missing37, ref missing37, ref missing37, ref missing37, ref missing37);
                Microsoft.Office.Interop.Word.Find wordfindstr38 = section.Range.Find;
                object FindText38 = "[26]";
                object replacementText38 = concl5;
                object missing38 = System.Type.Missing;
                wordfindstr38.Execute(ref FindText38, ref missing38, ref missing38, ref missing38, ref missing38, ref missing38, ref missing38, ref missing38, ref missing38, ref replacementText38, ref missing38, ref missing38, ref missing38, ref missing38, ref missing38);
                Microsoft.Office.Interop.Word.Find wordfindstr39 = section.Range.Find;
                object FindText39 = "[27]";
                object replacementText39 = concl6;
                object missing39 = System.Type.Missing;
                wordfindstr39.Execute(ref FindText39, ref missing39, ref missing39, ref missing39, ref missing39, ref missing39, ref missing39, ref missing39, ref missing39, ref replacementText39, ref missing39, ref missing39, ref missing39, ref missing39, ref missing39);
                Microsoft.Office.Interop.Word.Find wordfindstr40 = section.Range.Find;
                object FindText40 = "[28]";
                object replacementText40 = concl7;
                object missing40 = System.Type.Missing;
                wordfindstr40.Execute(ref FindText40, ref missing40, ref missing40, ref missing40, ref missing40, ref missing40, ref missing40, ref missing40, ref missing40, ref replacementText40, ref missing40, ref missing40, ref missing40, ref missing40, ref missing40);
                Microsoft.Office.Interop.Word.Find wordfindstr41 = section.Range.Find;
                object FindText41 = "[29]";
                // concl8 holds everything past character 1785, so it is the only conclusion chunk
                // that can be longer than 255 characters. It is therefore handed to
                // WriteAllButLastPiece rather than written directly.
                object replacementText41 = WriteAllButLastPiece(section, "[29]", concl8);
                object missing41 = System.Type.Missing;
                wordfindstr41.Execute(ref FindText41, ref missing41, ref missing41, ref missing41, ref missing41, ref missing41, ref missing41, ref missing41, ref missing41, ref replacementText41, ref missing41, ref missing41, ref missing41, ref missing41, ref missing41);
                Microsoft.Office.Interop.Word.Find wordfindstr32 = section.Range.Find;
                object FindText32 = "[21]";
                // The recommendation chunks go, in order, into [21] and then [30] to [36].
                object replacementText32 = reco1;
                object missing32 = System.Type.Missing;
                wordfindstr32.Execute(ref FindText32, ref missing32, ref missing32, ref missing32, ref missing32, ref missing32, ref missing32, ref missing32, ref missing32, ref replacementText32, ref missing32, ref missing32, ref missing32, ref missing32, ref missing32);
                Microsoft.Office.Interop.Word.Find wordfindstr42 = section.Range.Find;
                object FindText42 = "[30]";
                object replacementText42 = reco2;
                object missing42 = System.Type.Missing;
                wordfindstr42.Execute(ref FindText42, ref missing42, ref missing42, ref missing42, ref missing42, ref missing42, ref missing42, ref missing42, ref missing42, ref replacementText42, ref missing42, ref missing42, ref missing42, ref missing42, ref missing42);
                Microsoft.Office.Interop.Word.Find wordfindstr43 = section.Range.Find;
                object FindText43 = "[31]";
                object replacementText43 = reco3;
                object missing43 = System.Type.Missing;
                wordfindstr43.Execute(ref FindText43, ref missing43, ref missing43, ref missing43, ref missing43, ref missing43, ref missing43, ref missing43, ref missing43, ref replacementText43, ref missing43, ref missing43, ref missing43, ref missing43, ref missing43);
                Microsoft.Office.Interop.Word.Find wordfindstr44 = section.Range.Find;
                object FindText44 = "[32]";
                object replacementText44 = reco4;
                object missing44 = System.Type.Missing;
                wordfindstr44.Execute(ref FindText44, ref missing44, ref missing44, ref missing44, ref missing44, ref missing44, ref missing44, ref missing44, ref missing44, ref replacementText44, ref missing44, ref missing44, ref missing44, ref missing44, ref missing44);
                Microsoft.Office.Interop.Word.Find wordfindstr45 = section.Range.Find;
                object FindText45 = "[33]";
                object replacementText45 = reco5;
                object missing45 = System.Type.Missing;
                wordfindstr45.Execute(ref FindText45, ref missing45, ref missing45, ref missing45, ref missing45, ref missing45, ref missing45, ref missing45, ref missing45, ref replacementText45, ref missing45, ref missing45, ref missing45, ref missing45, ref missing45);
                Microsoft.Office.Interop.Word.Find wordfindstr46 = section.Range.Find;
                object FindText46 = "[34]";
                object replacementText46 = reco6;
                object missing46 = System.Type.Missing;
                wordfindstr46.Execute(ref FindText46, ref missing46, ref missing46, ref missing46, ref missing46, ref missing46, ref missing46, ref missing46, ref missing46, ref replacementText46, ref missing46, ref missing46, ref missing46, ref missing46, ref missing46);
                Microsoft.Office.Interop.Word.Find wordfindstr47 = section.Range.Find;
                object FindText47 = "[35]";
                object replacementText47 = reco7;
                object missing47 = System.Type.Missing;
                wordfindstr47.Execute(ref FindText47, ref missing47, ref missing47, ref missing47, ref missing47, ref missing47, ref missing47, ref missing47, ref missing47, ref replacementText47, ref missing47, ref missing47, ref missing47, ref missing47, ref missing47);
                Microsoft.Office.Interop.Word.Find wordfindstr48 = section.Range.Find;
                object FindText48 = "[36]";
                // The recommendation tail, reco8, can be longer than 255 characters and is routed
                // the same way as the conclusion tail.
                object replacementText48 = WriteAllButLastPiece(section, "[36]", reco8);
                object missing48 = System.Type.Missing;
                wordfindstr48.Execute(ref FindText48, ref missing48, ref missing48, ref missing48, ref missing48, ref missing48, ref missing48, ref missing48, ref missing48, ref replacementText48, ref missing48, ref missing48, ref missing48, ref missing48, ref missing48);
                Microsoft.Office.Interop.Word.Find wordfindstr34 = section.Range.Find;
                object FindText34 = "[22]";
                // Director is read without a null check, just like Expert.
                object replacementText34 = act.Director.FullName;
                object missing34 = System.Type.Missing;
                wordfindstr34.Execute(ref FindText34, ref missing34, ref missing34, ref missing34, ref missing34, ref missing34, ref missing34, ref missing34, ref missing34, ref replacementText34, ref missing34, ref missing34, ref missing34, ref missing34, ref missing34);

                // Rows 1 and 2 of the first template table are left untouched. Expertise data
                // starts at row 3, which must already exist in the template because the first item
                // is written before any row is added.
                Microsoft.Office.Interop.Word.Table t1 = worddoc.Tables[1];
                // n is the table row being filled. The displayed number is n − 2, so row 3 shows
                // "1.", row 4 shows "2." and so on.
                int n = 3;
                foreach (var item in act.Expertises)
                {
                    t1.Cell(n, 1).Range.Text = (n - 2).ToString() + ".";
                    t1.Cell(n, 2).Range.Text = item.Event.PolicyNumber;
                    t1.Cell(n, 3).Range.Text = item.Event.DocNumber;
                    t1.Cell(n, 4).Range.Text = item.Event.datestart;
                    t1.Cell(n, 5).Range.Text = item.Event.dateend;
                    t1.Cell(n, 6).Range.Text = item.Event.fp_tp.ToString();
                    // Column 7 shows the sanction code only when SanctionId is 2 or more. For
                    // lower ids it shows a dash and does not read Sanction.
                    t1.Cell(n, 7).Range.Text = item.SanctionId >= 2 ? item.Sanction.Code : "-";
                    t1.Cell(n, 8).Range.Text = item.nfp_tp.ToString();
                    // The per-row amount is the act-level penalty factor times the item's fine,
                    // divided by 100, formatted with "00.00". For example, a factor of 0.3 and a
                    // fine of 50 give 0.15, which is written as "00.15".
                    t1.Cell(n, 9).Range.Text = (penaltyCalculator.CalculatePenalty(act) * item.fine / 100).ToString("00.00");
                    n++;
                    // A new row is appended after every item except the last, so the table ends
                    // with exactly one row per expertise. With no expertises the loop never runs
                    // and row 3 stays as it is in the template.
                    if (item != act.Expertises.Last())
                    {
                        // Rows.Add appends at the end of the table, which is the row that n now
                        // points to.
                        t1.Rows.Add(); //Add new row
                    }
                }
                //table2
                t1 = worddoc.Tables[2];
                var row = 0; // comment rows written so far
                // The loop uses a 1-based index so that the "п." label refers to the expertise's
                // position in the full list, not to its position among the commented ones.
                for (var i = 1; i <= act.Expertises.Count; i++)
                {
                    // ElementAt works on any enumerable collection. On a type without an indexer,
                    // this walk from the start on each iteration makes the loop quadratic in the
                    // number of expertises.
                    Expertise item = act.Expertises.ElementAt(i - 1);
                    // Expertises without a violation comment are skipped and get no row. For
                    // example, comments on the 2nd and 5th expertises give table rows 1 and 2,
                    // labelled "п.2." and "п.5.".
                    if (item.ViolationComment != null)
                    {
                        // The template's second table already holds one row, so rows are added
                        // only from the second comment onward.
                        if (++row > 1)
                        {
                            t1.Rows.Add(); //Add new row
                        }
                        // Unlike the first table, this one is filled from row 1, so the template's
                        // second table carries no header row that needs to be kept.
                        t1.Cell(row, 1).Range.Text = "п." + i + ".";
                        t1.Cell(row, 2).Range.Text = item.ViolationComment;
                    }
                }
            }
            catch (Exception error)
            {
                // The document may not exist yet if creating it from the template failed, so it is
                // closed only when it was created.
                if (worddoc != null)
                {
                    // SaveChanges is false, so the partly filled document is discarded and Word
                    // shows no save prompt.
                    worddoc.Close(ref readOnly, ref missing, ref missing);
                }
                // Quitting Word here keeps a failed run from leaving a hidden Word process behind,
                // because Word is never made visible on this path.
                winword.Quit(ref missing, ref missing, ref missing);
                worddoc = null;
                winword = null;
                // The exception is passed on to the caller, so anything that called this method
                // must handle failures itself.
                throw error;

            }
            // This line is reached only on success. Word has stayed hidden during filling and is
            // shown only now, leaving the unsaved document for the user to review or save.
            winword.Visible = true;
        }
        #endregion
    }
}
