/*
 * Fills a Word document from a .dot template with the data of one Act and leaves the result open
 * in Word for the user. The method starts a hidden Word instance and creates a new document from
 * the template found in the working directory's Templates folder. It then replaces bracketed tags
 * such as [0] or [36] in the first section with act fields, using one Find.Execute call per tag.
 * Long free texts (purpose, recommendation, conclusion) are first cut into 255-character pieces,
 * each bound to its own tag, and the final, unbounded piece goes through WriteAllButLastPiece.
 * Each expertise of the act then becomes one row of the document's first table. On any exception
 * the document is closed unsaved, Word is quit and the exception is passed on; on success Word is
 * only made visible and nothing is saved.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Controls.Primitives;
using FirebirdSql.Data.FirebirdClient;
namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для ActEditing.xaml
    /// </summary>
    public partial class ActEditing : Window
    {
    
	/// <summary>
	/// Builds the document for one act and returns nothing; on success the only outcome is the Word
	/// window left open with the filled, unsaved document. act and its Expert, MedOrg, MedDoc,
	/// Reason, Director and Expertises members are dereferenced without checks, so they must be
	/// set. PurposeExp, Recommendation and Conclusion may be null, and their tags are then left
	/// empty.
	/// </summary>
	public void экмп_2019_сводный(Act act)
        {
            // Resolved from the act's year and month before Word is started and outside the try,
            // so a failure here happens while there is still no Word process to clean up.
            IPenaltyCalculator pc = PenaltyCalculator.GetPenaltyCalculator(act.Year, 
                act.Month);
            // This starts a separate Word process that stays hidden until Visible is set at the
            // very end. It is created outside the try, so if creating it fails there is nothing
            // for the catch block to close.
            Word._Application WordApp = new Word.Application();
            Word._Document WordDoc = null;
            // The path is built from the process's current working directory, not from the
            // executable's folder, so the template is found only when that directory holds
            // Templates\Акт_ЭКМП_сводный_2019.dot. It is typed object because the interop Add
            // method takes its arguments by ref.
            object Template = Environment.CurrentDirectory + @"\Templates\Акт_ЭКМП_сводный_2019.dot";
            // Missing.Value stands for each optional by-ref COM argument left at Word's default,
            // and falseValue is the SaveChanges argument used when the document is closed after a
            // failure.
            object missing = System.Reflection.Missing.Value;
            object falseValue = false;
            // Everything from here to the end of the table loop sits under the try, so any COM or
            // data error on the way triggers the cleanup in the catch block.
            try
            {

                // tmp1 to tmp6 receive conclusion pieces one to six, and concl1 and concl2 receive
                // pieces seven and eight; rec1 to rec8 hold the recommendation pieces. Every
                // variable starts as an empty string, so a tag whose piece is not needed is
                // replaced by nothing and disappears from the output.
                string tmp1 = "";
                string tmp2 = "";
                string tmp3 = "";
                string tmp4 = "";
                string tmp5 = "";
                string tmp6 = "";
                string rec1 = "";
                string rec2 = "";
                string rec3 = "";
                string rec4 = "";
                string rec5 = "";
                string rec6 = "";
                string rec7 = "";
                string rec8 = "";
                string concl1 = "";
                string concl2 = "";

                string purpose1 = "";
                string purpose2 = "";

                // A null purpose leaves both pieces empty, so [47] and [48] are simply cleared.
                if (act.PurposeExp != null)
                {
                    // Word's Find limits ReplaceWith to 255 characters, which is why long texts
                    // are cut into 255-character pieces spread over consecutive template tags. A
                    // purpose of 300 characters gives 255 characters for [47] and 45 for [48]. A
                    // text of exactly 255 characters stays whole in purpose1.
                    if (act.PurposeExp.Length > 255)
                    {
                        // Substring(255) has no upper bound, so purpose2 holds everything past the
                        // first 255 characters, however long that is.
                        purpose1 = act.PurposeExp.Substring(0, 255);
                        purpose2 = act.PurposeExp.Substring(255);
                    }
                    else
                    {
                        purpose1 = act.PurposeExp;
                    }
                }
                // A null recommendation leaves rec1 to rec8 empty, and all of [36] to [43] are
                // then cleared.
                if (act.Recommendation != null)
                {
                    // The branches test the longest case first, and the first one that matches
                    // decides how many full 255-character pieces are cut; the last piece is always
                    // the rest of the text. An 800-character text fails every test down to > 1020,
                    // matches > 765, and gives rec1 to rec3 of 255 characters each (characters 0
                    // to 764) and rec4 with the remaining 35. rec5 to rec8 stay empty.
                    if (act.Recommendation.Length > 1785)
                    {
                        rec1 = act.Recommendation.Substring(0, 255);
                        rec2 = act.Recommendation.Substring(255, 255);
                        rec3 = act.Recommendation.Substring(510, 255);
                        rec4 = act.Recommendation.Substring(765, 255);
                        rec5 = act.Recommendation.Substring(1020, 255);
                        rec6 = act.Recommendation.Substring(1275, 255);
                        rec7 = act.Recommendation.Substring(1530, 255);
                        // Only here is the tail unbounded. A 2000-character recommendation leaves
                        // 215 characters in rec8, and any text longer than 2040 characters makes
                        // rec8 longer than 255.
                        rec8 = act.Recommendation.Substring(1785);
                    }
                    else if (act.Recommendation.Length > 1530)
                    {
                        // A text of exactly 1785 characters comes here rather than to the branch
                        // above, and rec7 = Substring(1530) is then exactly 255 characters long.
                        rec1 = act.Recommendation.Substring(0, 255);
                        rec2 = act.Recommendation.Substring(255, 255);
                        rec3 = act.Recommendation.Substring(510, 255);
                        rec4 = act.Recommendation.Substring(765, 255);
                        rec5 = act.Recommendation.Substring(1020, 255);
                        rec6 = act.Recommendation.Substring(1275, 255);
                        rec7 = act.Recommendation.Substring(1530);
                    }
                    else if (act.Recommendation.Length > 1275)
                    {
                        rec1 = act.Recommendation.Substring(0, 255);
                        rec2 = act.Recommendation.Substring(255, 255);
                        rec3 = act.Recommendation.Substring(510, 255);
                        rec4 = act.Recommendation.Substring(765, 255);
                        rec5 = act.Recommendation.Substring(1020, 255);
                        rec6 = act.Recommendation.Substring(1275);
                    }
                    else if (act.Recommendation.Length > 1020)
                    {
                        rec1 = act.Recommendation.Substring(0, 255);
                        rec2 = act.Recommendation.Substring(255, 255);
                        rec3 = act.Recommendation.Substring(510, 255);
                        rec4 = act.Recommendation.Substring(765, 255);
                        rec5 = act.Recommendation.Substring(1020);
                    }
                    else if (act.Recommendation.Length > 765)
                    {
                        rec1 = act.Recommendation.Substring(0, 255);
                        rec2 = act.Recommendation.Substring(255, 255);
                        rec3 = act.Recommendation.Substring(510, 255);
                        rec4 = act.Recommendation.Substring(765);
                    }
                    else if (act.Recommendation.Length > 510)
                    {
                        rec1 = act.Recommendation.Substring(0, 255);
                        rec2 = act.Recommendation.Substring(255, 255);
                        rec3 = act.Recommendation.Substring(510);
                    }
                    else if (act.Recommendation.Length > 255)
                    {
                        rec1 = act.Recommendation.Substring(0, 255);
                        rec2 = act.Recommendation.Substring(255);
                    }
                    else
                    {
                        // At 255 characters or fewer, including an empty string, the whole text
                        // goes to rec1 and the other seven pieces stay empty.
                        rec1 = act.Recommendation;
                    }
                }
                if (act.Conclusion != null)
                {
                    // Same split at the same 255-character boundaries as the recommendation, but
                    // the pieces go to tmp1 to tmp6 and then to concl1 and concl2. A 600-character
                    // conclusion matches > 510: tmp1 gets characters 0 to 254, tmp2 gets 255 to
                    // 509 and tmp3 the last 90, leaving tmp4 through concl2 empty. A null
                    // conclusion leaves all eight empty.
                    if (act.Conclusion.Length > 1785)
                    {
                        tmp1 = act.Conclusion.Substring(0, 255);
                        tmp2 = act.Conclusion.Substring(255, 255);
                        tmp3 = act.Conclusion.Substring(510, 255);
                        tmp4 = act.Conclusion.Substring(765, 255);
                        tmp5 = act.Conclusion.Substring(1020, 255);
                        tmp6 = act.Conclusion.Substring(1275, 255);
                        concl1 = act.Conclusion.Substring(1530, 255);
                        // concl2 is the unbounded tail and is non-empty only for conclusions
                        // longer than 1785 characters.
                        concl2 = act.Conclusion.Substring(1785);
                    }
                    else if (act.Conclusion.Length > 1530)
                    {
                        tmp1 = act.Conclusion.Substring(0, 255);
                        tmp2 = act.Conclusion.Substring(255, 255);
                        tmp3 = act.Conclusion.Substring(510, 255);
                        tmp4 = act.Conclusion.Substring(765, 255);
                        tmp5 = act.Conclusion.Substring(1020, 255);
                        tmp6 = act.Conclusion.Substring(1275, 255);
                        concl1 = act.Conclusion.Substring(1530);
                    }
                    else if (act.Conclusion.Length > 1275)
                    {
                        tmp1 = act.Conclusion.Substring(0, 255);
                        tmp2 = act.Conclusion.Substring(255, 255);
                        tmp3 = act.Conclusion.Substring(510, 255);
                        tmp4 = act.Conclusion.Substring(765, 255);
                        tmp5 = act.Conclusion.Substring(1020, 255);
                        tmp6 = act.Conclusion.Substring(1275);
                    }
                    else if (act.Conclusion.Length > 1020)
                    {
                        tmp1 = act.Conclusion.Substring(0, 255);
                        tmp2 = act.Conclusion.Substring(255, 255);
                        tmp3 = act.Conclusion.Substring(510, 255);
                        tmp4 = act.Conclusion.Substring(765, 255);
                        tmp5 = act.Conclusion.Substring(1020);
                    }
                    else if (act.Conclusion.Length > 765)
                    {
                        tmp1 = act.Conclusion.Substring(0, 255);
                        tmp2 = act.Conclusion.Substring(255, 255);
                        tmp3 = act.Conclusion.Substring(510, 255);
                        tmp4 = act.Conclusion.Substring(765);
                    }
                    else if (act.Conclusion.Length > 510)
                    {
                        tmp1 = act.Conclusion.Substring(0, 255);
                        tmp2 = act.Conclusion.Substring(255, 255);
                        tmp3 = act.Conclusion.Substring(510);
                    }
                    else if (act.Conclusion.Length > 255)
                    {
                        tmp1 = act.Conclusion.Substring(0, 255);
                        tmp2 = act.Conclusion.Substring(255);
                    }
                    else
                    {
                        tmp1 = act.Conclusion;
                    }
                }
                // These eleven values are never changed in this method. Tags [23], [24], [31],
                // [32], [33], [14], [25], [26], [28], [29] and [30] are therefore always replaced
                // by empty text and vanish from the document.
                string conclusion4 = "";
                string conclusion5 = "";
                string conclusion6 = "";
                string conclusion7 = "";
                string conclusion8 = "";
                string conclusion11 = "";
                string conclusion12 = "";
                string conclusion13 = "";
                string conclusion14 = "";
                string conclusion15 = "";
                string conclusion16 = "";


                // Creates a new, unsaved document based on the template; the .dot file itself is
                // not changed. From here on WordDoc is non-null, which is what the catch block
                // checks before closing it.
                WordDoc = WordApp.Documents.Add(ref Template,
                    ref missing, ref missing, ref missing);

                // These locals are declared outside the following bare block and are reused by
                // every step inside it.
                Word.Section section;
                Word.Find find;
                Word.Table table;
                int row;
                {
                    // Word collections are 1-based, so this is the first section. All tag searches
                    // below cover only this section's main text, so a tag placed in another
                    // section or in a header or footer is left as it is.
                    section = WordDoc.Sections[1];

                    // A new Range is taken for every search because a successful Execute moves the
                    // Range it belongs to onto the found text. Reusing one Find object would
                    // narrow each later search to that spot, while starting from section.Range
                    // each time makes every search cover the whole section again.
                    find = section.Range.Find;
                    // In Execute the first argument is the text to find and the tenth is
                    // ReplaceWith; the Replace argument (the eleventh) and all match options are
                    // left missing.
                    find.Execute("[0]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.ActNumber, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    // [0] is searched again with a different value. Because each search starts
                    // over the whole section, this call can only change something if a [0] is
                    // still in the section after the previous call.
                    find.Execute("[0]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.ExpTypeString, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    // The start date is written with the current culture's month name, with the
                    // day inside « and » and the letter г directly after the year without a dot,
                    // unlike the dates written into [34], [101] and [102].
                    find.Execute("[1]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.DateStarts.ToString("«dd» MMMM yyyyг"), Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    // The speciality is appended only when its text is longer than one character,
                    // so an empty or one-character speciality yields just the full name. [46]
                    // further down receives the full name without it.
                    find.Execute("[2]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.Expert.FullName + (act.Expert.Speciality.Length > 1 ? " по специальности " + act.Expert.Speciality : ""), Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[4]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.MedOrg.Name, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[5]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.MTypeString, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    // The tag receives the number of expertises, which is also the number of data
                    // rows the table loop below fills.
                    find.Execute("[8]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.Expertises.Count, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[11]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.MedDoc.MedDocName, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[12]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.DopDoc, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);


                    // The clearing searches run before any free text is written, so the user's
                    // conclusion and recommendation are not yet in the section while these tags
                    // are removed.
                    find = section.Range.Find;
                    find.Execute("[23]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion4, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[24]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion5, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[31]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion6, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[32]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion7, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[33]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion8, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[14]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion11, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[25]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion12, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[26]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion13, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[28]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion14, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[29]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion15, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[30]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, conclusion16, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    // tmp1 to tmp6, concl1 and the result produced for concl2 fill [15], [18] to
                    // [22], [44] and [45] in that order, and an empty piece just removes its tag.
                    // From here on, text already written into the section is searched by every
                    // later Execute, so a literal tag such as [18] or [36] inside a conclusion
                    // piece would be filled by the search for that tag as well.
                    find = section.Range.Find;
                    find.Execute("[15]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp1, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[18]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp2, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[19]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp3, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;

                    find.Execute("[20]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp4, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;

                    find.Execute("[21]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp5, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[22]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp6, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[44]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, concl1, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    // WriteAllButLastPiece receives the section, the tag and the unbounded tail,
                    // and it is evaluated before this Execute runs. Its return value, not concl2
                    // itself, is what replaces [45]. For any conclusion of 1785 characters or
                    // fewer it is still called, with an empty string.
                    find.Execute("[45]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, WriteAllButLastPiece(section, "[45]", concl2), Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    // This is a second pass over the same conclusion tags with the same values.
                    // Each call works on a fresh whole-section range, so this pass fills any copy
                    // of a tag that the first pass left in the document, and a tag with no copy
                    // left is not found and nothing changes. WriteAllButLastPiece is called a
                    // second time with the same arguments.
                    find = section.Range.Find;
                    find.Execute("[15]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp1, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[18]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp2, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[19]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp3, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[20]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp4, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[21]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp5, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[22]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, tmp6, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[44]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, concl1, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[45]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, WriteAllButLastPiece(section, "[45]", concl2), Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    // Only the full name goes here, without the speciality suffix used for [2].
                    find.Execute("[46]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.Expert.FullName, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[166]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.Reason.Text, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    // [16] receives the same expertise type text as the second [0] search.
                    find.Execute("[16]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.ExpTypeString, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    // purpose1 is at most 255 characters. purpose2, which is empty for purposes of
                    // up to 255 characters, goes through WriteAllButLastPiece below in the same
                    // way as concl2.
                    find.Execute("[47]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, purpose1, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[48]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, WriteAllButLastPiece(section, "[48]", purpose2), Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[17]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.OwnerName, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[27]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.Director.FullName, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);



                    find = section.Range.Find;
                    // One tag receives the whole period as "с <start> по <end>", with both dates
                    // in the same format and a trailing dot; [101] and [102] below receive the two
                    // dates separately.
                    find.Execute("[34]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, "с " + act.DateStartExp.ToString("«dd» MMMM yyyyг.")+
                            " по " + act.DateEndExp.ToString("«dd» MMMM yyyyг."), Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    // rec1 to rec8 fill [36] to [43] in order, and as with the conclusion only the
                    // last tag is given its value through WriteAllButLastPiece.
                    find.Execute("[36]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec1, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[37]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec2, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[38]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec3, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[39]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec4, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[40]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec5, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[41]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec6, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[42]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec7, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[43]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, WriteAllButLastPiece(section, "[43]", rec8), Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    // This is a second pass over the recommendation tags with the same values and
                    // the same effect as the second conclusion pass: copies left after the first
                    // pass are filled, and tags already gone are not found.
                    find = section.Range.Find;
                    find.Execute("[36]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec1, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[37]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec2, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[38]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec3, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[39]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec4, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[40]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec5, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[41]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec6, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[42]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, rec7, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[43]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, WriteAllButLastPiece(section, "[43]", rec8), Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[101]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.DateStartExp.ToString("«dd» MMMM yyyyг."), Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    find = section.Range.Find;
                    find.Execute("[102]", Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, act.DateEndExp.ToString("«dd» MMMM yyyyг."), Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);


                    // This is the document's first table (1-based). The loop writes data from row
                    // 4 on, so rows 1 to 3 keep whatever the template has in them.
                    table = WordDoc.Tables[1];

                    // Row 4 must already exist in the template's table, because the first
                    // expertise is written into it before any row is added.
                    row = 4;

                    // Each expertise fills one row from its Event and its own comment; e.Event is
                    // read without checks, so it must be set for every expertise.
                    foreach (Expertise e in act.Expertises)
                    {

                        // Column 1 gets a running number derived from the row: row 4 gives "1.",
                        // row 5 gives "2.", and so on.
                        table.Cell(row, 1).Range.Text = (row - 3) + ".";

                        table.Cell(row, 2).Range.Text = e.Event.PolicyNumber;
                        table.Cell(row, 3).Range.Text = e.Event.DocNumber;

                        table.Cell(row, 4).Range.Text = e.Event.datestart;
                        table.Cell(row, 5).Range.Text = e.Event.dateend;

                        table.Cell(row, 6).Range.Text = e.Event.Diag;
                        // The format pads the value to at least two integer digits and rounds it
                        // to two decimals, so 5.5 becomes 05.50 and 123.456 becomes 123.46; the
                        // decimal separator comes from the current culture.
                        table.Cell(row, 7).Range.Text = e.Event.fp_tp.ToString("00.00");
                        // Column 8 is the only column taken from the expertise itself rather than
                        // from its Event.
                        table.Cell(row, 8).Range.Text = e.ViolationComment;
                        
                        // A row is appended only while more expertises remain. With three
                        // expertises, rows 5 and 6 are added after rows 4 and 5 are filled, and
                        // after row 6 the test 7 <= 6 fails, so no empty row is left at the end.
                        // Rows.Add without arguments appends at the bottom, so the next iteration
                        // writes into the new row only if row 4 was the table's last row. With no
                        // expertises the loop does not run and row 4 stays as in the template.
                        ++row;
                        if (row <= act.Expertises.Count + 3)
                            table.Rows.Add();
                    }




                }
            }
            catch (Exception ex)
            {
                // WordDoc is still null when the failure happened before Documents.Add returned,
                // for example when the template cannot be opened. Otherwise the half-filled
                // document is closed with SaveChanges false, so nothing is written to disk.
                if (WordDoc != null)
                    WordDoc.Close(ref falseValue, ref missing, ref missing);
                // Quitting ends the Word process this method started, so a failed run does not
                // leave a hidden Word instance behind. The exception is then passed on to the
                // caller.
                WordApp.Quit(ref missing, ref missing, ref missing);
                WordDoc = null;
                WordApp = null;
                throw ex;
            }
            // This is reached only when every step succeeded. The filled document stays open and
            // unsaved in the now visible Word window, and the Word process keeps running for the
            // user to save or close it.
            WordApp.Visible = true;

        }
    }
}
