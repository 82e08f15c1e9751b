/*
 * Fills in a Word act form from an Act and leaves it open in Word for the user. It first picks a
 * penalty calculator for the act's starting year and month, then starts a hidden Word instance and
 * creates a new document from the Приложение6_230n.dot template under Templates in the working
 * directory. The purpose, conclusion and recommendation texts are cut into 255-character pieces,
 * each held in its own local and sent to its own bracketed marker such as "[19]" or "[23]". Every
 * marker in section 1 is then searched and given its value, and the first table gets one row per
 * expertise from row 4 down. On success Word is made visible with the filled, unsaved document; if
 * an exception is thrown inside the try, the document is closed unsaved, Word is quit and the
 * exception is rethrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Reflection;

namespace ActsExpertise
{
    /// <summary>
    /// Interaction logic for ActEditing.xaml
    /// </summary>
    public partial class ActEditing : Window
    {
        /// <summary>
        /// Builds the document for one Act; it returns nothing and never saves the result. It reads
        /// Year, Month, YearEnd, MonthEnd, the text fields, Expert, Reason, MedOrg, Director,
        /// MedDoc and Expertises. A null Expert, Reason, MedOrg, Director, MedDoc or Expertises
        /// throws NullReferenceException inside the try, so control goes to the catch and the
        /// caller gets the exception.
        /// </summary>
        public void экмп_плановый_230n(Act act)
        {
            // Runs before Word is started and outside the try, so an exception here leaves no Word
            // process to clean up. Only the starting Year and Month choose the calculator, not
            // YearEnd or MonthEnd. Its CalculatePenalty is called much later, for marker [14].
            IPenaltyCalculator penaltyCalculator = PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month);

            // Creating the Application object launches a separate Word process through COM. A new
            // instance starts hidden and stays hidden until Visible is set at the very end, so the
            // replacements happen out of the user's sight. Typing the variable as _Application
            // makes Quit resolve to the method, with no clash with the Quit event of the same
            // name.
            Microsoft.Office.Interop.Word._Application winword = new Microsoft.Office.Interop.Word.Application();
            /* Создаём новый документ word на основании нашего шаблона */
            /* Старайтесь использовать Missing.Value везде где можно, т.к. пустая трата памяти */
            Microsoft.Office.Interop.Word._Document document = null;
            // Missing.Value passed by ref tells COM interop to let Word use the default for that
            // optional parameter. The Execute calls below pass it for every argument except the
            // text to find and the replacement.
            object missing = Missing.Value;
            // Passed as SaveChanges to Close in the catch, so a failed fill discards the document
            // rather than saving it or asking the user.
            object missingFalse = false;
            // Everything from opening the template to filling the table sits inside this try, so
            // that an exception at any step leads to closing the document and quitting Word. The
            // final Visible assignment is outside it and runs only on success.
            try
            {
                // The path is built from Environment.CurrentDirectory, which is the process
                // working directory at the moment of the call, not the folder of the executable.
                // If the working directory has changed, the template is not found, Documents.Add
                // throws, and the catch runs.
                object templatePathObj = Environment.CurrentDirectory + "\\Templates\\Приложение6_230n.dot";
                // Documents.Add with a .dot path creates a new untitled document based on the
                // template; the template file itself is not changed. The three remaining optional
                // arguments take Word's defaults.
                document = winword.Documents.Add(ref templatePathObj, ref missing, ref missing, ref missing);
                // Задержка
                Microsoft.Office.Interop.Word.Section section = null;
                // Loop flag: set to true when reading Sections[1] throws a COMException, which
                // sends the do-while round again.
                bool Wait = false;
                // Repeats until document.Sections[1] can be read without a COMException, so the
                // later calls on section 1 run against a ready document. A failed read retries at
                // once, with no pause; the 100 ms sleep happens only after a successful read. Any
                // other exception type leaves the loop and goes to the outer catch.
                do
                {
                    try
                    {
                        section = document.Sections[1]; System.Threading.Thread.Sleep(100); Wait = false;// Если документ не обьявлен подождите и потом обьявите
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    { Wait = true; }
                } while (Wait == true);

                // conclusion0 to conclusion16 hold up to 17 consecutive slices of act.Conclusion.
                // A slice that the text does not reach stays an empty string and is still passed
                // as the replacement for its marker.
                string conclusion0 = "";
                // Sixteen more slots after conclusion0: 16 full slices of 255 characters cover
                // 4080 characters, and conclusion16 takes whatever comes after that.
                string conclusion1 = "", conclusion2 = "", conclusion3 = "", conclusion4 = "", conclusion5 = "", conclusion6 = "", conclusion7 = "", conclusion8 = "", conclusion9 = "", conclusion10 = "", conclusion11 = "", conclusion12 = "", conclusion13 = "", conclusion14 = "", conclusion15 = "", conclusion16 = "";
                // The purpose text is split into at most two parts: the first 255 characters go to
                // marker [16] and the rest to [37].
                string purpiceExp0 = "", purpiceExp1 = "";
                // A null PurposeExp leaves both parts as empty strings.
                if (act.PurposeExp != null)
                {
                    // Only lengths above 255 are split. A purpose of 400 characters gives
                    // purpiceExp0 with indices 0–254 (255 characters) and purpiceExp1 with the
                    // remaining 145 characters from index 255. The second part has no upper bound,
                    // so all text past index 254 goes into [37] in one piece.
                    if (act.PurposeExp.Length > 255 * 1)
                    {
                        purpiceExp0 = act.PurposeExp.Substring(0 * 255, 255);
                        purpiceExp1 = act.PurposeExp.Substring(1 * 255);
                    }
                    else
                    {
                        // Lengths from 0 to 255, including an empty string, go whole into
                        // purpiceExp0, and purpiceExp1 stays empty.
                        purpiceExp0 = act.PurposeExp;
                    }
                }
                // The conclusion is cut into pieces of 255 characters because Word's Find.Execute
                // does not accept a replacement string longer than 255 characters. A null
                // Conclusion leaves all 17 pieces empty.
                if (act.Conclusion != null)
                {
                    // The tests run from the longest case down, so the first branch that matches
                    // is the one with the largest k where the length is greater than 255·k. That
                    // branch fills pieces 0 to k−1 with 255 characters each and puts the rest into
                    // piece k. For k from 1 to 15 the rest is 1 to 255 characters long; for k = 16
                    // it can be any length. All higher pieces stay empty.
                    if (act.Conclusion.Length > 255 * 16)
                    {
                        // More than 4080 characters: pieces 0–15 start at 0, 255, …, 3825 and each
                        // holds 255 characters, and conclusion16 takes everything from index 4080
                        // on. A text of 5000 characters leaves 920 in conclusion16, so only this
                        // last piece can be longer than 255.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255, 255);
                        conclusion7 = act.Conclusion.Substring(7 * 255, 255);
                        conclusion8 = act.Conclusion.Substring(8 * 255, 255);
                        conclusion9 = act.Conclusion.Substring(9 * 255, 255);
                        conclusion10 = act.Conclusion.Substring(10 * 255, 255);
                        conclusion11 = act.Conclusion.Substring(11 * 255, 255);
                        conclusion12 = act.Conclusion.Substring(12 * 255, 255);
                        conclusion13 = act.Conclusion.Substring(13 * 255, 255);
                        conclusion14 = act.Conclusion.Substring(14 * 255, 255);
                        conclusion15 = act.Conclusion.Substring(15 * 255, 255);
                        conclusion16 = act.Conclusion.Substring(16 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 15)
                    {
                        // 3826 to 4080 characters: pieces 0–14 are full and conclusion15 starts at
                        // index 3825. At exactly 4080 characters it holds a full 255; at 3826 it
                        // holds a single character. conclusion16 stays empty.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255, 255);
                        conclusion7 = act.Conclusion.Substring(7 * 255, 255);
                        conclusion8 = act.Conclusion.Substring(8 * 255, 255);
                        conclusion9 = act.Conclusion.Substring(9 * 255, 255);
                        conclusion10 = act.Conclusion.Substring(10 * 255, 255);
                        conclusion11 = act.Conclusion.Substring(11 * 255, 255);
                        conclusion12 = act.Conclusion.Substring(12 * 255, 255);
                        conclusion13 = act.Conclusion.Substring(13 * 255, 255);
                        conclusion14 = act.Conclusion.Substring(14 * 255, 255);
                        conclusion15 = act.Conclusion.Substring(15 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 14)
                    {
                        // 3571 to 3825 characters: conclusion14 starts at index 3570. For example,
                        // 3600 characters leave 30 for conclusion14, and pieces 15 and 16 stay
                        // empty.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255, 255);
                        conclusion7 = act.Conclusion.Substring(7 * 255, 255);
                        conclusion8 = act.Conclusion.Substring(8 * 255, 255);
                        conclusion9 = act.Conclusion.Substring(9 * 255, 255);
                        conclusion10 = act.Conclusion.Substring(10 * 255, 255);
                        conclusion11 = act.Conclusion.Substring(11 * 255, 255);
                        conclusion12 = act.Conclusion.Substring(12 * 255, 255);
                        conclusion13 = act.Conclusion.Substring(13 * 255, 255);
                        conclusion14 = act.Conclusion.Substring(14 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 13)
                    {
                        // 3316 to 3570 characters: thirteen full pieces, and conclusion13 takes
                        // the rest from index 3315.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255, 255);
                        conclusion7 = act.Conclusion.Substring(7 * 255, 255);
                        conclusion8 = act.Conclusion.Substring(8 * 255, 255);
                        conclusion9 = act.Conclusion.Substring(9 * 255, 255);
                        conclusion10 = act.Conclusion.Substring(10 * 255, 255);
                        conclusion11 = act.Conclusion.Substring(11 * 255, 255);
                        conclusion12 = act.Conclusion.Substring(12 * 255, 255);
                        conclusion13 = act.Conclusion.Substring(13 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 12)
                    {
                        // 3061 to 3315 characters: conclusion12 starts at index 3060. A text of
                        // 3100 characters gives it 40 characters.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255, 255);
                        conclusion7 = act.Conclusion.Substring(7 * 255, 255);
                        conclusion8 = act.Conclusion.Substring(8 * 255, 255);
                        conclusion9 = act.Conclusion.Substring(9 * 255, 255);
                        conclusion10 = act.Conclusion.Substring(10 * 255, 255);
                        conclusion11 = act.Conclusion.Substring(11 * 255, 255);
                        conclusion12 = act.Conclusion.Substring(12 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 11)
                    {
                        // 2806 to 3060 characters: conclusion11 starts at index 2805.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255, 255);
                        conclusion7 = act.Conclusion.Substring(7 * 255, 255);
                        conclusion8 = act.Conclusion.Substring(8 * 255, 255);
                        conclusion9 = act.Conclusion.Substring(9 * 255, 255);
                        conclusion10 = act.Conclusion.Substring(10 * 255, 255);
                        conclusion11 = act.Conclusion.Substring(11 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 10)
                    {
                        // 2551 to 2805 characters: conclusion10 starts at index 2550. Exactly 2805
                        // characters fill it with a full 255 and still stay in this branch,
                        // because the test above needs a length strictly greater than 2805.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255, 255);
                        conclusion7 = act.Conclusion.Substring(7 * 255, 255);
                        conclusion8 = act.Conclusion.Substring(8 * 255, 255);
                        conclusion9 = act.Conclusion.Substring(9 * 255, 255);
                        conclusion10 = act.Conclusion.Substring(10 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 9)
                    {
                        // 2296 to 2550 characters: conclusion9 takes the rest from index 2295.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255, 255);
                        conclusion7 = act.Conclusion.Substring(7 * 255, 255);
                        conclusion8 = act.Conclusion.Substring(8 * 255, 255);
                        conclusion9 = act.Conclusion.Substring(9 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 8)
                    {
                        // 2041 to 2295 characters: conclusion8 takes the rest from index 2040.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255, 255);
                        conclusion7 = act.Conclusion.Substring(7 * 255, 255);
                        conclusion8 = act.Conclusion.Substring(8 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 7)
                    {
                        // 1786 to 2040 characters: conclusion7 starts at index 1785. For example,
                        // 1800 characters leave it 15.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255, 255);
                        conclusion7 = act.Conclusion.Substring(7 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 6)
                    {
                        // 1531 to 1785 characters: conclusion6 starts at index 1530.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255, 255);
                        conclusion6 = act.Conclusion.Substring(6 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 5)
                    {
                        // 1276 to 1530 characters: conclusion5 starts at index 1275.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255, 255);
                        conclusion5 = act.Conclusion.Substring(5 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 4)
                    {
                        // 1021 to 1275 characters: conclusion4 starts at index 1020.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255, 255);
                        conclusion4 = act.Conclusion.Substring(4 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 3)
                    {
                        // 766 to 1020 characters: conclusion3 starts at index 765.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255, 255);
                        conclusion3 = act.Conclusion.Substring(3 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 2)
                    {
                        // 511 to 765 characters. For 600: conclusion0 holds indices 0–254,
                        // conclusion1 holds 255–509, conclusion2 holds the last 90 characters, and
                        // the 14 higher pieces stay empty.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255, 255);
                        conclusion2 = act.Conclusion.Substring(2 * 255);
                    }
                    else if (act.Conclusion.Length > 255 * 1)
                    {
                        // 256 to 510 characters: two pieces. Exactly 510 gives two full pieces of
                        // 255, because the branch above needs more than 510. Lengths from 0 to 255
                        // fall through to the final else and go whole into conclusion0.
                        conclusion0 = act.Conclusion.Substring(0 * 255, 255);
                        conclusion1 = act.Conclusion.Substring(1 * 255);
                    }
                    else { conclusion0 = act.Conclusion; }
                }

                // recommendation1 to recommendation17 are split the same way as the conclusion,
                // but numbered from 1: recommendationN holds the slice that starts at index
                // (N−1)·255.
                string recommendation1 = "", recommendation2 = "", recommendation3 = "", recommendation4 = "", recommendation5 = "", recommendation6 = "", recommendation7 = "", recommendation8 = "", recommendation9 = "", recommendation10 = "", recommendation11 = "", recommendation12 = "", recommendation13 = "", recommendation14 = "", recommendation15 = "", recommendation16 = "", recommendation17 = "";
                // A null Recommendation leaves all 17 pieces empty.
                if (act.Recommendation != null)
                {
                    // More than 4080 characters: recommendation1–16 take 255 characters each, and
                    // recommendation17 takes everything from index 4080 on, with no limit on its
                    // length.
                    if (act.Recommendation.Length > 255 * 16)
                    {
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255, 255);
                        recommendation8 = act.Recommendation.Substring(7 * 255, 255);
                        recommendation9 = act.Recommendation.Substring(8 * 255, 255);
                        recommendation10 = act.Recommendation.Substring(9 * 255, 255);
                        recommendation11 = act.Recommendation.Substring(10 * 255, 255);
                        recommendation12 = act.Recommendation.Substring(11 * 255, 255);
                        recommendation13 = act.Recommendation.Substring(12 * 255, 255);
                        recommendation14 = act.Recommendation.Substring(13 * 255, 255);
                        recommendation15 = act.Recommendation.Substring(14 * 255, 255);
                        recommendation16 = act.Recommendation.Substring(15 * 255, 255);
                        recommendation17 = act.Recommendation.Substring(16 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 15)
                    {
                        // 3826 to 4080 characters: recommendation16 takes the rest from index
                        // 3825, between 1 and 255 characters.
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255, 255);
                        recommendation8 = act.Recommendation.Substring(7 * 255, 255);
                        recommendation9 = act.Recommendation.Substring(8 * 255, 255);
                        recommendation10 = act.Recommendation.Substring(9 * 255, 255);
                        recommendation11 = act.Recommendation.Substring(10 * 255, 255);
                        recommendation12 = act.Recommendation.Substring(11 * 255, 255);
                        recommendation13 = act.Recommendation.Substring(12 * 255, 255);
                        recommendation14 = act.Recommendation.Substring(13 * 255, 255);
                        recommendation15 = act.Recommendation.Substring(14 * 255, 255);
                        recommendation16 = act.Recommendation.Substring(15 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 14)
                    {
                        // 3571 to 3825 characters: recommendation15 starts at index 3570.
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255, 255);
                        recommendation8 = act.Recommendation.Substring(7 * 255, 255);
                        recommendation9 = act.Recommendation.Substring(8 * 255, 255);
                        recommendation10 = act.Recommendation.Substring(9 * 255, 255);
                        recommendation11 = act.Recommendation.Substring(10 * 255, 255);
                        recommendation12 = act.Recommendation.Substring(11 * 255, 255);
                        recommendation13 = act.Recommendation.Substring(12 * 255, 255);
                        recommendation14 = act.Recommendation.Substring(13 * 255, 255);
                        recommendation15 = act.Recommendation.Substring(14 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 13)
                    {
                        // 3316 to 3570 characters: recommendation14 starts at index 3315.
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255, 255);
                        recommendation8 = act.Recommendation.Substring(7 * 255, 255);
                        recommendation9 = act.Recommendation.Substring(8 * 255, 255);
                        recommendation10 = act.Recommendation.Substring(9 * 255, 255);
                        recommendation11 = act.Recommendation.Substring(10 * 255, 255);
                        recommendation12 = act.Recommendation.Substring(11 * 255, 255);
                        recommendation13 = act.Recommendation.Substring(12 * 255, 255);
                        recommendation14 = act.Recommendation.Substring(13 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 12)
                    {
                        // 3061 to 3315 characters: recommendation13 starts at index 3060.
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255, 255);
                        recommendation8 = act.Recommendation.Substring(7 * 255, 255);
                        recommendation9 = act.Recommendation.Substring(8 * 255, 255);
                        recommendation10 = act.Recommendation.Substring(9 * 255, 255);
                        recommendation11 = act.Recommendation.Substring(10 * 255, 255);
                        recommendation12 = act.Recommendation.Substring(11 * 255, 255);
                        recommendation13 = act.Recommendation.Substring(12 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 11)
                    {
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255, 255);
                        recommendation8 = act.Recommendation.Substring(7 * 255, 255);
                        recommendation9 = act.Recommendation.Substring(8 * 255, 255);
                        recommendation10 = act.Recommendation.Substring(9 * 255, 255);
                        recommendation11 = act.Recommendation.Substring(10 * 255, 255);
                        recommendation12 = act.Recommendation.Substring(11 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 10)
                    {
                        // 2551 to 2805 characters: recommendation11 starts at index 2550. For
                        // example, 2600 characters leave it 50.
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255, 255);
                        recommendation8 = act.Recommendation.Substring(7 * 255, 255);
                        recommendation9 = act.Recommendation.Substring(8 * 255, 255);
                        recommendation10 = act.Recommendation.Substring(9 * 255, 255);
                        recommendation11 = act.Recommendation.Substring(10 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 9)
                    {
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255, 255);
                        recommendation8 = act.Recommendation.Substring(7 * 255, 255);
                        recommendation9 = act.Recommendation.Substring(8 * 255, 255);
                        recommendation10 = act.Recommendation.Substring(9 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 8)
                    {
                        // 2041 to 2295 characters: recommendation9 starts at index 2040.
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255, 255);
                        recommendation8 = act.Recommendation.Substring(7 * 255, 255);
                        recommendation9 = act.Recommendation.Substring(8 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 7)
                    {
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255, 255);
                        recommendation8 = act.Recommendation.Substring(7 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 6)
                    {
                        // 1531 to 1785 characters: recommendation7 starts at index 1530.
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255, 255);
                        recommendation7 = act.Recommendation.Substring(6 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 5)
                    {
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255, 255);
                        recommendation6 = act.Recommendation.Substring(5 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 4)
                    {
                        // 1021 to 1275 characters: recommendation5 starts at index 1020.
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255, 255);
                        recommendation5 = act.Recommendation.Substring(4 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 3)
                    {
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255, 255);
                        recommendation4 = act.Recommendation.Substring(3 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 2)
                    {
                        // 511 to 765 characters. A text of 700 characters gives 255 each to
                        // recommendation1 and recommendation2, and the last 190 to
                        // recommendation3.
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255, 255);
                        recommendation3 = act.Recommendation.Substring(2 * 255);
                    }
                    else if (act.Recommendation.Length > 255 * 1)
                    {
                        // 256 to 510 characters. For 300, recommendation2 gets the last 45
                        // characters. Texts of 255 characters or fewer go whole into
                        // recommendation1 through the final else.
                        recommendation1 = act.Recommendation.Substring(0 * 255, 255);
                        recommendation2 = act.Recommendation.Substring(1 * 255);
                    }
                    else { recommendation1 = act.Recommendation; }
                }


                /*  Указываем вместо какого слова
                 * вставлять текст, вводим замену и применяем её. */
                Microsoft.Office.Interop.Word.Find findObject = document.Sections[1].Range.Find;

                // Every replacement below follows one pattern: a fresh Find from
                // document.Sections[1].Range, a marker string as FindText (first argument) and a
                // value as ReplaceWith (tenth argument). Each Find comes from a new Range over the
                // whole section, so each search covers the whole section instead of going on from
                // the previous hit. Marker [20] gets "плановой" when ExpTypeId is 3 and "целевой"
                // for any other value.
                object find_text = "[20]", wrap = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_text = (act.ExpTypeId == 3) ? "плановой" : "целевой";
                // Find.Execute takes fifteen optional parameters by reference. Positions 2–9
                // (match options, direction, wrap, format) and 11–15 (replace mode and
                // script-specific matching) are left to Word's defaults here.
                findObject.Execute(ref find_text,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_text,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                /* 
                 * Поиск и замена заполнений в тексте ##Акта № ## от «»_______ 20__ г.##
                 */
                Microsoft.Office.Interop.Word.Find findTextSost = document.Sections[1].Range.Find;

                // [0] gets act.ActNumber as it is. The markers are handled in a fixed order, and
                // text put in by an earlier replacement is part of the section that the later
                // searches scan.
                object find_textSost = "[0]", wrapSost = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_textSost = act.ActNumber;
                findTextSost.Execute(ref find_textSost,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_textSost,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findTextSost0 = document.Sections[1].Range.Find;

                // [1] gets DateStarts as a two-digit day in «», the full month name, a four-digit
                // year and a literal г. The month name and formatting follow the current culture
                // of the thread.
                object find_textSost0 = "[1]", wrapSost0 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_textSost0 = act.DateStarts.ToString("«dd» MMMM yyyyг");
                findTextSost0.Execute(ref find_textSost0,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_textSost0,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);


                Microsoft.Office.Interop.Word.Find findTextSost1 = document.Sections[1].Range.Find;

                // [2] gets act.OwnerName.
                object find_textSost1 = "[2]", wrapSost1 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_textSost1 = act.OwnerName;
                findTextSost1.Execute(ref find_textSost1,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_textSost1,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTextSost2 = document.Sections[1].Range.Find;

                // [3] gets the expert's FullName; the same value goes into [38] again further
                // down. A null act.Expert throws NullReferenceException here and sends control to
                // the catch.
                object find_textSost2 = "[3]", wrapSost2 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_textSost2 = act.Expert.FullName;
                findTextSost2.Execute(ref find_textSost2,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_textSost2,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTextSost3 = document.Sections[1].Range.Find;

                // [4] gets the expert's Speciality.
                object find_textSost3 = "[4]", wrapSost3 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_textSost3 = act.Expert.Speciality;
                findTextSost3.Execute(ref find_textSost3,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_textSost3,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTextSost4 = document.Sections[1].Range.Find;

                // [5] gets the Text of act.Reason; a null Reason throws here.
                object find_textSost4 = "[5]", wrapSost4 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_textSost4 = act.Reason.Text;
                findTextSost4.Execute(ref find_textSost4,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_textSost4,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTextSost5 = document.Sections[1].Range.Find;

                // [6] joins the organisation name and address with a comma and a space. String
                // concatenation treats a null part as empty, so a null Address gives the name
                // followed by ", ".
                object find_textSost5 = "[6]", wrapSost5 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_textSost5 = act.MedOrg.Name + ", " + act.MedOrg.Address;
                findTextSost5.Execute(ref find_textSost5,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_textSost5,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTextSost6 = document.Sections[1].Range.Find;

                // [7] covers whole months. The start is day 1 of Year/Month, and the end is the
                // last day of YearEnd/MonthEnd from DateTime.DaysInMonth, so a MonthEnd of 2 gives
                // day 29 in a leap year and 28 otherwise. The DateTime constructor throws
                // ArgumentOutOfRangeException for a month outside 1–12, which ends in the catch.
                object find_textSost6 = "[7]", wrapSost6 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_textSost6 = "с " + new DateTime((int)act.Year, (int)act.Month, 1).ToString("«dd» MMMM yyyyг.") + " по " + new DateTime((int)act.YearEnd, (int)act.MonthEnd, DateTime.DaysInMonth((int)act.YearEnd, (int)act.MonthEnd)).ToString("«dd» MMMM yyyyг.");
                findTextSost6.Execute(ref find_textSost6,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_textSost6,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                /* 
                 * Поиск и замена заполнений в тексте в таблице: Таблица 1
                 */
                Microsoft.Office.Interop.Word.Find findTableArticul = document.Sections[1].Range.Find;

                // [8] gets the number of expertises, the same count that decides how many table
                // rows are filled below. It is passed as a boxed int, not as a formatted string.
                object find_TableArticul = "[8]", wrapTableArticul = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul = act.Expertises.Count;
                findTableArticul.Execute(ref find_TableArticul,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_TableArticul,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTabl2 = document.Sections[1].Range.Find;

                // [9] and [11] both get act.dcount, and [10] and [12] both get act.dpercent, so
                // the template shows each of these values in two places.
                object find_tabl2 = "[9]", wrapTabl2 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_tabl2 = act.dcount;
                findTabl2.Execute(ref find_tabl2,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_tabl2,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTableArticul3 = document.Sections[1].Range.Find;

                // [10] gets act.dpercent, passed as it is with no format string.
                object find_TableArticul3 = "[10]", wrapTableArticul3 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul3 = act.dpercent;
                findTableArticul3.Execute(ref find_TableArticul3,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_TableArticul3,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findtabl3 = document.Sections[1].Range.Find;

                // [11] gets the same act.dcount as [9].
                object find_tabl3 = "[11]", wrapTabl3 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_tabl3 = act.dcount;
                findtabl3.Execute(ref find_tabl3,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_tabl3,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTableArticul4 = document.Sections[1].Range.Find;

                // [12] gets the same act.dpercent as [10].
                object find_TableArticul4 = "[12]", wrapTableArticul4 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul4 = act.dpercent;
                findTableArticul4.Execute(ref find_TableArticul4,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul4,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTableArticul5 = document.Sections[1].Range.Find;

                // [13] gets act.nfpsum with no formatting.
                object find_TableArticul5 = "[13]", wrapTableArticul5 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul5 = act.nfpsum;
                findTableArticul5.Execute(ref find_TableArticul5,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul5,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTableArticul6 = document.Sections[1].Range.Find;

                // [14] multiplies act.fsum by the value CalculatePenalty returns for this act. The
                // custom format "00.00" pads to at least two integer digits and rounds to two
                // decimals: 5.5 becomes "05.50" and 1234.567 becomes "1234.57". The point is
                // written as the decimal separator of the current culture.
                object find_TableArticul6 = "[14]", wrapTableArticul6 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul6 = (act.fsum * penaltyCalculator.CalculatePenalty(act)).ToString("00.00");
                findTableArticul6.Execute(ref find_TableArticul6,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul6,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findMType = document.Sections[1].Range.Find;

                // [15] gets act.MTypeString.
                object find_MType = "[15]", wrapMType = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_MType = act.MTypeString;
                findMType.Execute(ref find_MType,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref replace_MType,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul7 = document.Sections[1].Range.Find;

                // [16] and [37] together hold the purpose text. When the purpose is 255 characters
                // or fewer, [37] gets an empty string.
                object find_TableArticul7 = "[16]", wrapTableArticul7 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul7 = purpiceExp0;
                TableArticul7.Execute(ref find_TableArticul7,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul7,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul27 = document.Sections[1].Range.Find;

                // [37] gets the purpose text from index 255 on, with no limit on its length.
                object find_TableArticul27 = "[37]", wrapTableArticul27 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul27 = purpiceExp1;
                TableArticul27.Execute(ref find_TableArticul27,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul27,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul8 = document.Sections[1].Range.Find;

                // [17] and [18] get the expertise start and end dates, in the same day–month–year
                // form as [1] but with a period after г.
                object find_TableArticul8 = "[17]", wrapTableArticul8 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul8 = act.DateStartExp.ToString("«dd» MMMM yyyyг.");
                TableArticul8.Execute(ref find_TableArticul8,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul8,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul9 = document.Sections[1].Range.Find;

                // [18] gets DateEndExp in the same format as [17].
                object find_TableArticul9 = "[18]", wrapTableArticul9 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul9 = act.DateEndExp.ToString("«dd» MMMM yyyyг.");
                TableArticul9.Execute(ref find_TableArticul9,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul9,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul10 = document.Sections[1].Range.Find;

                // Conclusion pieces 0–16 go, in order, to markers [19], [23]–[29] and [49]–[57].
                // The marker numbers are not consecutive, so each piece is tied to its marker by
                // these explicit pairs, not by arithmetic.
                object find_TableArticul10 = "[19]", wrapTableArticul10 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul10 = conclusion0;
                TableArticul10.Execute(ref find_TableArticul10,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul10,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul14 = document.Sections[1].Range.Find;

                // conclusion1, characters 255–509, goes to [23].
                object find_TableArticul14 = "[23]", wrapTableArticul14 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul14 = conclusion1;
                TableArticul14.Execute(ref find_TableArticul14,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul14,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul15 = document.Sections[1].Range.Find;

                object find_TableArticul15 = "[24]", wrapTableArticul15 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul15 = conclusion2;
                TableArticul15.Execute(ref find_TableArticul15,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul15,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul16 = document.Sections[1].Range.Find;

                object find_TableArticul16 = "[25]", wrapTableArticul16 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul16 = conclusion3;
                TableArticul16.Execute(ref find_TableArticul16,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul16,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul17 = document.Sections[1].Range.Find;

                object find_TableArticul17 = "[26]", wrapTableArticul17 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul17 = conclusion4;
                TableArticul17.Execute(ref find_TableArticul17,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul17,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul18 = document.Sections[1].Range.Find;

                // conclusion5, characters 1275–1529, goes to [27].
                object find_TableArticul18 = "[27]", wrapTableArticul18 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul18 = conclusion5;
                TableArticul18.Execute(ref find_TableArticul18,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul18,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul19 = document.Sections[1].Range.Find;

                object find_TableArticul19 = "[28]", wrapTableArticul19 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul19 = conclusion6;
                TableArticul19.Execute(ref find_TableArticul19,
                ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing,
                ref missing, ref missing, ref replace_TableArticul19,
                ref missing, ref missing, ref missing,
                ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul20 = document.Sections[1].Range.Find;

                // conclusion7, characters 1785–2039, goes to [29], the last of the [23]–[29] run.
                object find_TableArticul20 = "[29]", wrapTableArticul20 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul20 = conclusion7;
                TableArticul20.Execute(ref find_TableArticul20,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul20,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul21 = document.Sections[1].Range.Find;

                // conclusion8, characters 2040–2294, goes to marker [49]; the marker numbers in
                // between are used for recommendations, names and the medical document.
                object find_TableArticul21 = "[49]", wrapTableArticul21 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul21 = conclusion8;
                TableArticul21.Execute(ref find_TableArticul21,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul21,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul22 = document.Sections[1].Range.Find;

                object find_TableArticul22 = "[50]", wrapTableArticul22 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul22 = conclusion9;
                TableArticul22.Execute(ref find_TableArticul22,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul22,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul23 = document.Sections[1].Range.Find;

                object find_TableArticul23 = "[51]", wrapTableArticul23 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul23 = conclusion10;
                TableArticul23.Execute(ref find_TableArticul23,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul23,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul24 = document.Sections[1].Range.Find;

                object find_TableArticul24 = "[52]", wrapTableArticul24 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul24 = conclusion11;
                TableArticul24.Execute(ref find_TableArticul24,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul24,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul25 = document.Sections[1].Range.Find;

                // conclusion12, starting at index 3060, goes to [53].
                object find_TableArticul25 = "[53]", wrapTableArticul25 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul25 = conclusion12;
                TableArticul25.Execute(ref find_TableArticul25,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul25,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul26 = document.Sections[1].Range.Find;

                object find_TableArticul26 = "[54]", wrapTableArticul26 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul26 = conclusion13;
                TableArticul26.Execute(ref find_TableArticul26,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul26,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul28 = document.Sections[1].Range.Find;

                object find_TableArticul28 = "[55]", wrapTableArticul28 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul28 = conclusion14;
                TableArticul28.Execute(ref find_TableArticul28,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul28,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul29 = document.Sections[1].Range.Find;

                object find_TableArticul29 = "[56]", wrapTableArticul29 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul29 = conclusion15;
                TableArticul29.Execute(ref find_TableArticul29,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul29,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul30 = document.Sections[1].Range.Find;

                // conclusion16, the tail from index 4080 with no limit on its length, goes to
                // [57].
                object find_TableArticul30 = "[57]", wrapTableArticul30 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul30 = conclusion16;
                TableArticul30.Execute(ref find_TableArticul30,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul30,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul11 = document.Sections[1].Range.Find;

                // Recommendation pieces 1–17 go, in order, to [21], [30]–[36] and [40]–[48].
                object find_TableArticul11 = "[21]", wrapTableArticul11 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul11 = recommendation1;
                TableArticul11.Execute(ref find_TableArticul11,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul11,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul12 = document.Sections[1].Range.Find;

                // recommendation2, characters 255–509, goes to [30].
                object find_TableArticul12 = "[30]", wrapTableArticul12 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul12 = recommendation2;
                TableArticul12.Execute(ref find_TableArticul12,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul12,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul131 = document.Sections[1].Range.Find;

                object find_TableArticul131 = "[31]", wrapTableArticul131 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul131 = recommendation3;
                TableArticul131.Execute(ref find_TableArticul131,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul131,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul132 = document.Sections[1].Range.Find;

                object find_TableArticul132 = "[32]", wrapTableArticul132 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul132 = recommendation4;
                TableArticul132.Execute(ref find_TableArticul132,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul132,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul13 = document.Sections[1].Range.Find;

                object find_TableArticul13 = "[33]", wrapTableArticul13 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul13 = recommendation5;
                TableArticul13.Execute(ref find_TableArticul13,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul13,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul135 = document.Sections[1].Range.Find;

                object find_TableArticul135 = "[34]", wrapTableArticul135 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul135 = recommendation6;
                TableArticul135.Execute(ref find_TableArticul135,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul135,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul136 = document.Sections[1].Range.Find;

                object find_TableArticul136 = "[35]", wrapTableArticul136 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul136 = recommendation7;
                TableArticul136.Execute(ref find_TableArticul136,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul136,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul137 = document.Sections[1].Range.Find;

                // recommendation8, characters 1785–2039, goes to [36], the last of the [30]–[36]
                // run.
                object find_TableArticul137 = "[36]", wrapTableArticul137 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul137 = recommendation8;
                TableArticul137.Execute(ref find_TableArticul137,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul137,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul138 = document.Sections[1].Range.Find;

                // recommendation9, characters 2040–2294, goes to marker [40], after [38] and [39],
                // which hold names and the medical document below.
                object find_TableArticul138 = "[40]", wrapTableArticul138 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul138 = recommendation9;
                TableArticul138.Execute(ref find_TableArticul138,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul138,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul139 = document.Sections[1].Range.Find;

                object find_TableArticul139 = "[41]", wrapTableArticul139 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul139 = recommendation10;
                TableArticul139.Execute(ref find_TableArticul139,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul139,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul140 = document.Sections[1].Range.Find;

                object find_TableArticul140 = "[42]", wrapTableArticul140 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul140 = recommendation11;
                TableArticul140.Execute(ref find_TableArticul140,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul140,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul141 = document.Sections[1].Range.Find;

                object find_TableArticul141 = "[43]", wrapTableArticul141 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul141 = recommendation12;
                TableArticul141.Execute(ref find_TableArticul141,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul141,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul142 = document.Sections[1].Range.Find;

                object find_TableArticul142 = "[44]", wrapTableArticul142 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul142 = recommendation13;
                TableArticul142.Execute(ref find_TableArticul142,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul142,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul143 = document.Sections[1].Range.Find;

                object find_TableArticul143 = "[45]", wrapTableArticul143 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul143 = recommendation14;
                TableArticul143.Execute(ref find_TableArticul143,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul143,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul144 = document.Sections[1].Range.Find;

                object find_TableArticul144 = "[46]", wrapTableArticul144 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul144 = recommendation15;
                TableArticul144.Execute(ref find_TableArticul144,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul144,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul145 = document.Sections[1].Range.Find;

                object find_TableArticul145 = "[47]", wrapTableArticul145 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul145 = recommendation16;
                TableArticul145.Execute(ref find_TableArticul145,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul145,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find TableArticul146 = document.Sections[1].Range.Find;

                // recommendation17, the tail from index 4080, goes to [48].
                object find_TableArticul146 = "[48]", wrapTableArticul146 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul146 = recommendation17;
                TableArticul146.Execute(ref find_TableArticul146,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul146,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTableArticul2 = document.Sections[1].Range.Find;

                // [38] repeats the expert's full name already placed in [3].
                object find_TableArticul2 = "[38]", wrapTableArticul2 = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul2 = act.Expert.FullName;
                findTableArticul2.Execute(ref find_TableArticul2,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul2,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTableArticul21 = document.Sections[1].Range.Find;

                // [22] gets the director's full name. A null act.Director throws here, after all
                // the earlier markers have been replaced, and the catch then discards the partly
                // filled document.
                object find_TableArticul21b = "[22]", wrapTableArticul21b = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul21b = act.Director.FullName;
                findTableArticul21.Execute(ref find_TableArticul21b,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul21b,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                Microsoft.Office.Interop.Word.Find findTableArticul3b = document.Sections[1].Range.Find;

                // [39] gets MedDoc.MedDocName; it is the last marker replaced before the table is
                // filled.
                object find_TableArticul3b = "[39]", wrapTableArticul3b = Microsoft.Office.Interop.Word.WdFindWrap.wdFindStop, replace_TableArticul3b = act.MedDoc.MedDocName;
                findTableArticul3b.Execute(ref find_TableArticul3b,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing, ref replace_TableArticul3b,
                   ref missing, ref missing, ref missing,
                   ref missing, ref missing);

                /* 
                 * Заполнение таблицы с данными
                 */
                Microsoft.Office.Interop.Word.Table tab4 = document.Tables[1];

                // Expertise rows start at row 4 of the first table in the document; the rows above
                // it stay as the template has them. ws4 is the row to write, and ws4 minus 3 is
                // the running number written in column 1.
                int ws4 = 4;
                // Rows are written in the order act.Expertises is enumerated. Each Cell call needs
                // row ws4 to exist: the template supplies row 4, and each later row is appended at
                // the end of the iteration before. Rows.Add without BeforeRow appends at the end
                // of the table, so the new row is row ws4 only while row 4 is the table's last
                // row.
                foreach (var ex in act.Expertises)
                {
                    // The first row gets "1.", the second "2.", and so on.
                    tab4.Cell(ws4, 1).Range.Text = (ws4 - 3) + ".";
                    tab4.Cell(ws4, 2).Range.Text = ex.Event.PolicyNumber;
                    tab4.Cell(ws4, 3).Range.Text = ex.Event.DocNumber;
                    tab4.Cell(ws4, 4).Range.Text = ex.Event.datestart;
                    tab4.Cell(ws4, 5).Range.Text = ex.Event.dateend;
                    tab4.Cell(ws4, 6).Range.Text = ex.Event.Diag;
                    // The event cost is formatted like [14]: 12 becomes "12.00" and 0.5 becomes
                    // "00.50".
                    tab4.Cell(ws4, 7).Range.Text = ex.Event.fp_tp.ToString("00.00");
                    tab4.Cell(ws4, 8).Range.Text = ex.ViolationComment;
                    ws4++;
                    // A row is added only when another expertise follows. With 3 expertises: after
                    // row 4, ws4 is 5 and 1 < 3 adds row 5; after row 5, 2 < 3 adds row 6; after
                    // row 6, 3 < 3 is false, so no blank row is left at the end. With none, the
                    // loop body never runs and row 4 stays as in the template.
                    if (ws4 - 4 < act.Expertises.Count)
                    {
                        // Missing.Value as BeforeRow makes Word append the row after the current
                        // last row.
                        tab4.Rows.Add(ref missing);
                    }
                }
            }
            catch (Exception exc)
            {
                // Closes the partly filled document without saving, using missingFalse as
                // SaveChanges, then quits the hidden Word process started above.
                document.Close(ref missingFalse, ref missing, ref missing);
                winword.Quit(ref missing, ref missing, ref missing);
                // Clearing both references drops this method's hold on the COM wrappers before the
                // exception leaves the method.
                document = null;
                winword = null;
                // Passes the exception on to the caller after Close and Quit have been called, so
                // the caller sees the failure and no document is shown.
                throw exc;

            }
            // Reached only when the try finished without an exception. Making Word visible hands
            // the filled, unsaved document to the user. The method neither saves nor quits, so the
            // Word process keeps running after it returns.
            winword.Visible = true;
        }
    }
}
