/*
 * Builds a summary act in Microsoft Word from an Act. A new document is created from the
 * Приложение1.dot template, bracketed placeholders such as [0] or [35] are replaced one by one
 * through Word's Find, and two of the document's tables are filled row by row. Reason text for
 * each case comes from a stored procedure in one of four databases chosen by MTypeId, and sanction
 * sums and codes come from the database behind sank.Current. Arrays indexed by expertise position
 * carry that data into later placeholders, so the table loop must run before them.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Input;
using FirebirdSql.Data.FirebirdClient;
using Clipboard = System.Windows.Clipboard;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using ActsExpertise;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для ActEditing.xaml
    /// </summary>
    public partial class ActEditing : Window
    {
        #region
        /// <summary>
        /// Печать сводного мэк акта
        /// </summary>
        /// <param name="act"></param>
        public void мэк_сводный(Act act)
        {
            // config.xml is read from the current directory before anything else, because the
            // company value gates printing below.
            ConfigFile c = new ConfigFile();
            c.Open("config.xml");
            // Printing is refused only when both conditions hold: the act's own CheckSum returns
            // false and the configured company value is "45". The method then returns before Word
            // is started, so nothing needs cleaning up.
            if (!act.CheckSum()&&c["company"]=="45")
            {
                MessageBox.Show("Печать недоступна"); return;
            }
            Microsoft.Office.Interop.Word._Application oWord;
            Microsoft.Office.Interop.Word._Document oDoc = null;
            // Missing.Value is passed for every optional COM argument the Word calls below do not
            // set, so Word uses its defaults for them.
            object oMissing = System.Reflection.Missing.Value;
            // Passed as SaveChanges to Document.Close in the catch block: false discards the
            // half-filled document instead of saving it.
            object status = false;
            // Word is started before the try block, so every later failure, including a missing
            // template, reaches the catch that quits this instance.
            oWord = new Microsoft.Office.Interop.Word.Application();
            // sankmeks and sanksID hold one entry per expertise, in the order the table loop
            // visits them (index = table row − 3). The summary section reads them after that loop.
            String[] sankmeks = new String[act.Expertises.Count];

            Int32[] sanksID = new Int32[act.Expertises.Count];
            try
            {
                // c1..c8 feed placeholders [28]..[35] in order. Pieces that the conclusion's
                // length does not reach stay empty, so their placeholders are replaced with
                // nothing.
                string c1 = "";
                string c2 = "";
                string c3 = "";
                string c4 = "";
                string c5 = "";
                string c6 = "";
                string c7 = "";
                string c8 = "";

                // With a null conclusion all eight pieces stay empty, so placeholders [28]..[35]
                // are all cleared.
                if (act.Conclusion != null)
                {
                    // Only c8 is unbounded, so only [35] can receive more than 255 characters; it
                    // is then written in steps.
                    if (act.Conclusion.Length > 1785)
                    {
                        // Each cut starts at a multiple of 255 and c1..c7 hold exactly 255
                        // characters. For a 2000-character conclusion c8 is the remaining 2000 −
                        // 1785 = 215 characters.
                        c1 = act.Conclusion.Substring(0, 255);
                        c2 = act.Conclusion.Substring(255, 255);
                        c3 = act.Conclusion.Substring(510, 255);
                        c4 = act.Conclusion.Substring(765, 255);
                        c5 = act.Conclusion.Substring(1020, 255);
                        c6 = act.Conclusion.Substring(1275, 255);
                        c7 = act.Conclusion.Substring(1530, 255);
                        c8 = act.Conclusion.Substring(1785);
                    }
                    else if (act.Conclusion.Length > 1530)
                    {
                        c1 = act.Conclusion.Substring(0, 255);
                        c2 = act.Conclusion.Substring(255, 255);
                        c3 = act.Conclusion.Substring(510, 255);
                        c4 = act.Conclusion.Substring(765, 255);
                        c5 = act.Conclusion.Substring(1020, 255);
                        c6 = act.Conclusion.Substring(1275, 255);
                        c7 = act.Conclusion.Substring(1530);
                    }
                    else if (act.Conclusion.Length > 1275)
                    {
                        c1 = act.Conclusion.Substring(0, 255);
                        c2 = act.Conclusion.Substring(255, 255);
                        c3 = act.Conclusion.Substring(510, 255);
                        c4 = act.Conclusion.Substring(765, 255);
                        c5 = act.Conclusion.Substring(1020, 255);
                        c6 = act.Conclusion.Substring(1275);
                    }
                    else if (act.Conclusion.Length > 1020)
                    {
                        c1 = act.Conclusion.Substring(0, 255);
                        c2 = act.Conclusion.Substring(255, 255);
                        c3 = act.Conclusion.Substring(510, 255);
                        c4 = act.Conclusion.Substring(765, 255);
                        c5 = act.Conclusion.Substring(1020);
                    }
                    else if (act.Conclusion.Length > 765)
                    {
                        c1 = act.Conclusion.Substring(0, 255);
                        c2 = act.Conclusion.Substring(255, 255);
                        c3 = act.Conclusion.Substring(510, 255);
                        c4 = act.Conclusion.Substring(765);
                    }
                    else if (act.Conclusion.Length > 510)
                    {
                        c1 = act.Conclusion.Substring(0, 255);
                        c2 = act.Conclusion.Substring(255, 255);
                        // Example: a 600-character conclusion lands here, so c1 = characters
                        // 0–254, c2 = 255–509 and c3 = the last 90. c4..c8 stay empty.
                        c3 = act.Conclusion.Substring(510);
                    }
                    else if (act.Conclusion.Length > 255)
                    {
                        c1 = act.Conclusion.Substring(0, 255);
                        c2 = act.Conclusion.Substring(255);
                    }
                    else
                    {
                        // A conclusion of up to 255 characters, including an empty one, goes into
                        // c1 alone.
                        c1 = act.Conclusion;
                    }
                }
                

                // The template is located relative to the process's current directory, not the
                // executable's folder. It is opened with Documents.Add, so a new document is
                // created and the .dot file itself is not changed.
                Object filename = System.Environment.CurrentDirectory + "\\Templates\\Приложение1.dot";
                oDoc = oWord.Documents.Add(ref filename, ref oMissing, ref oMissing, ref oMissing);
                // Only the first section is searched. Placeholders in any other section are not
                // replaced by the Find calls below.
                Microsoft.Office.Interop.Word.Section wordSection = oDoc.Sections[1];
                // A fresh Find is taken from a new whole-section Range for each placeholder. After
                // a successful search Word narrows a Range to the found text, so reusing one Range
                // would limit the following searches.
                Microsoft.Office.Interop.Word.Find wordFind = wordSection.Range.Find;

                object findText = "[0]";
                object replaceWithText = act.ActNumber;
                // FindText is the first argument and ReplaceWith the tenth; every other option is
                // left as Missing.
                wordFind.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind1 = wordSection.Range.Find;
                findText = "[1]";
                // The date prints as the day in guillemets, the full month name of the current
                // culture, then the year followed by "г". For 5 March 2021 this gives «05», the
                // month name, and "2021г".
                replaceWithText = act.DateStarts.ToString(@"«dd» MMMM yyyyг");
                wordFind1.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind2 = wordSection.Range.Find;
                findText = "[2]";
                replaceWithText = act.OwnerName;
                wordFind2.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind3 = wordSection.Range.Find;
                findText = "[3]";
                // MedOrg, Economist, Director and Expert are dereferenced directly. A null one
                // throws, and the catch block closes Word.
                replaceWithText = act.MedOrg.Name;
                wordFind3.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind4 = wordSection.Range.Find;
                findText = "[25]";
                replaceWithText = act.ReportNumber;
                wordFind4.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind5 = wordSection.Range.Find;
                findText = "[26]";
                replaceWithText = act.Economist.FullName;
                wordFind5.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind6 = wordSection.Range.Find;
                findText = "[27]";
                replaceWithText = act.Director.FullName;
                wordFind6.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind7 = wordSection.Range.Find;
                findText = "[28]";
                // Placeholders [28] to [34] take c1 to c7 in sequence; with a short conclusion
                // most of them receive empty strings.
                replaceWithText = c1;
                wordFind7.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                
                Microsoft.Office.Interop.Word.Find wordFind8 = wordSection.Range.Find;
                findText = "[29]";
                replaceWithText = c2;
                wordFind8.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind9 = wordSection.Range.Find;
                findText = "[30]";
                replaceWithText = c3;
                wordFind9.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind10 = wordSection.Range.Find;
                findText = "[31]";
                replaceWithText = c4;
                wordFind10.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind11 = wordSection.Range.Find;
                findText = "[32]";
                replaceWithText = c5;
                wordFind11.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind12 = wordSection.Range.Find;
                findText = "[33]";
                replaceWithText = c6;
                wordFind12.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind13 = wordSection.Range.Find;
                findText = "[34]";
                replaceWithText = c7;
                wordFind13.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind14 = wordSection.Range.Find;
                findText = "[35]";
                // WriteAllButLastPiece runs before this Execute and gets the section, the same tag
                // and c8. Its return value, not c8 itself, becomes the replacement for [35].
                replaceWithText = WriteAllButLastPiece(wordSection, "[35]", c8);
                wordFind14.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind15 = wordSection.Range.Find;
                findText = "[36]";
                // [36] receives the act's start date only for OwnerId 45001. For every other owner
                // the placeholder is cleared.
                replaceWithText = act.OwnerId == 45001 ? act.DateStarts.ToString(@"«dd» MMMM yyyyг") : "";
                wordFind15.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                // Only expertises with SanctionId greater than 2 are counted, grouped per sanction
                // in order of first appearance. Example: two cases with one sanction and one with
                // another give "по коду A случаев 2; по коду B случаев 1; ", where A and B are the
                // Code values from ActsDb.Current.Sanctions. With no such cases [4] becomes empty.
                string result = string.Join("",
                    act.Expertises.Where(a => a.SanctionId > 2).GroupBy(a => a.SanctionId)
                        .Select
                        (gr => (
                            String.Format("по коду {0} случаев {1}; ", ActsDb.Current.Sanctions[gr.Key].Code,
                                gr.Count()))));

                Microsoft.Office.Interop.Word.Find wordFind16 = wordSection.Range.Find;
                findText = "[4]";
                replaceWithText = result;
                wordFind16.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind17 = wordSection.Range.Find;
                findText = "[5]";
                // "0,0.00" adds group separators and two decimals, with at least two integer
                // digits. 1234.5 gives "1,234.50" under an invariant culture, and 5 gives "05.00".
                // The separator characters follow the current culture.
                replaceWithText = act.nfpsum.ToString("0,0.00");
                wordFind17.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind18 = wordSection.Range.Find;
                findText = "[6]";
                // "00.00" has no group separator. 1234.5 prints "1234.50" and 5 prints "05.00".
                replaceWithText = act.fsum.ToString("00.00");
                wordFind18.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind19 = wordSection.Range.Find;
                findText = "[7]";
                replaceWithText = act.Period;
                wordFind19.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind20 = wordSection.Range.Find;
                findText = "[8]";
                replaceWithText = act.MTypeString;
                wordFind20.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind21 = wordSection.Range.Find;
                findText = "[9]";
                replaceWithText = act.FullCountReport;
                wordFind21.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);


                // listreason[i] receives the reason text for the i-th expertise from the stored
                // procedure below. An entry stays null if the call for that case fails.
                String[] listreason = new String[act.Expertises.Count];


                // All four workers are opened for every act, whatever its type, and are disposed
                // together when this block ends.
                using (var polis = new DbFramework.DbWorker(PolDb.Current))
                using (var stac = new DbFramework.DbWorker(StacDb.Current))
                using (var amb = new DbFramework.DbWorker(AmbDbEx.Current))
                using (var disp = new DbFramework.DbWorker(DispDb.Current))
                {
                    // These defaults are overwritten by the branches below; the SQL Server
                    // commands always come from the amb worker.
                    SqlCommand dbPol = (SqlCommand)amb.CreateCommand();
                    SqlCommand dbf = (SqlCommand)amb.CreateCommand();
                    FbCommand dbfb = (FbCommand)disp.CreateCommand();
                    FbCommand dbfb1 = (FbCommand)disp.CreateCommand();
                    // MTypeId picks the source. 4 uses the SQL Server worker amb, 3 uses polis,
                    // and 30 or any value whose integer division by 10 is 30 (300 to 309) uses
                    // disp. Every other type uses stac.
                    if (act.MTypeId == 4)
                    {
                        dbPol = (SqlCommand)amb.CreateCommand();
                        dbf = (SqlCommand)amb.CreateCommand();
                    }
                    else if (act.MTypeId == 3)
                    {
                        dbfb = (FbCommand)polis.CreateCommand();
                        dbfb1 = (FbCommand)polis.CreateCommand();
                    }
                    else if (act.MTypeId == 30 || act.MTypeId / 10 == 30)
                    {
                        dbfb = (FbCommand)disp.CreateCommand();
                        dbfb1 = (FbCommand)disp.CreateCommand();
                    }
                    else
                    {
                        dbfb = (FbCommand)stac.CreateCommand();
                        dbfb1 = (FbCommand)stac.CreateCommand();
                    }
                    if (act.MTypeId == 4)
                    {
                        // Only @idcase is an input; all other parameters are outputs.
                        // Variable-length outputs get explicit sizes (30, 30, 50), since SqlClient
                        // needs a size for output strings.
                        dbPol.CommandText = "get_info_sluch";
                        dbPol.CommandType = CommandType.StoredProcedure;
                        dbPol.Parameters.Add("@idcase", SqlDbType.Int);
                        dbPol.Parameters.Add("@sumv", SqlDbType.Money);
                        dbPol.Parameters.Add("@polis", SqlDbType.VarChar);
                        dbPol.Parameters.Add("@nHistory", SqlDbType.Int);
                        dbPol.Parameters.Add("@date_1", SqlDbType.DateTime);
                        dbPol.Parameters.Add("@date_2", SqlDbType.DateTime);
                        dbPol.Parameters.Add("@ds", SqlDbType.VarChar);
                        dbPol.Parameters.Add("@usl_ok", SqlDbType.VarChar);
                        dbPol.Parameters.Add("@dr", SqlDbType.DateTime);

                        // The same command and parameter set are reused for every case; only the
                        // @idcase value changes between calls.
                        for (int i = 0; i < act.Expertises.Count; i++)
                        {
                            dbPol.Parameters["@idcase"].Value = act.Expertises.ElementAt(i).Event.Id;
                            dbPol.Parameters["@sumv"].Direction = ParameterDirection.Output;
                            dbPol.Parameters["@polis"].Direction = ParameterDirection.Output;
                            dbPol.Parameters["@polis"].Size = 30;
                            dbPol.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                            dbPol.Parameters["@date_1"].Direction = ParameterDirection.Output;
                            dbPol.Parameters["@date_2"].Direction = ParameterDirection.Output;
                            dbPol.Parameters["@ds"].Direction = ParameterDirection.Output;
                            dbPol.Parameters["@ds"].Size = 30;
                            dbPol.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                            dbPol.Parameters["@usl_ok"].Size = 50;
                            dbPol.Parameters["@dr"].Direction = ParameterDirection.Output;
                            // The procedure returns its data through output parameters, so
                            // ExecuteNonQuery is enough, and @usl_ok is read straight after each
                            // call.
                            dbPol.ExecuteNonQuery();

                            listreason[i] = Convert.ToString(dbPol.Parameters["@usl_ok"].Value);
                        }
                    }
                    else
                    {
                        // A transaction is begun and committed at once on stac before the
                        // connection is chosen, and the same begin-and-commit on stac repeats at
                        // the top of each loop pass below.
                        FbTransaction trans = (FbTransaction)stac.Connection.BeginTransaction();
                        trans.Commit();
                        FbConnection conn = (FbConnection)stac.Connection;
                        // The same MTypeId rules as above pick the Firebird connection that the
                        // command and its transactions will use.
                        if (act.MTypeId == 3)
                        {
                            trans = (FbTransaction)polis.Connection.BeginTransaction();
                            conn = (FbConnection)polis.Connection;
                        }
                        else if (act.MTypeId == 30 || act.MTypeId / 10 == 30)
                        {
                            trans = (FbTransaction)disp.Connection.BeginTransaction();
                            conn = (FbConnection)disp.Connection;
                        }
                        else
                        {
                            trans = (FbTransaction)stac.Connection.BeginTransaction();
                            conn = (FbConnection)stac.Connection;
                        }
                        // The command is built on the chosen connection and bound to the
                        // transaction just begun. That transaction is committed once the
                        // parameters are declared.
                        dbfb = new FbCommand("get_info_sluch", conn, trans);
                        dbfb.CommandType = CommandType.StoredProcedure;
                        dbfb.Parameters.Add("@idcase", FbDbType.Integer);
                        dbfb.Parameters.Add("@sumv", FbDbType.Decimal);
                        dbfb.Parameters.Add("@polis", FbDbType.VarChar);
                        // Unlike the SQL Server branch, @nHistory is declared as VarChar here and
                        // given a size of 50 in the loop.
                        dbfb.Parameters.Add("@nHistory", FbDbType.VarChar);
                        dbfb.Parameters.Add("@date_1", FbDbType.Date);
                        dbfb.Parameters.Add("@date_2", FbDbType.Date);
                        dbfb.Parameters.Add("@ds", FbDbType.VarChar);
                        dbfb.Parameters.Add("@usl_ok", FbDbType.VarChar);
                        dbfb.Parameters.Add("@dr", FbDbType.Date);
                        trans.Commit();
                        for (int i = 0; i < act.Expertises.Count; i++)
                        {
                            // Each case gets its own transaction on the chosen connection. It is
                            // attached to the command before execution and committed after the
                            // reader is closed.
                            trans = (FbTransaction)stac.Connection.BeginTransaction();
                            trans.Commit();
                            conn = (FbConnection)stac.Connection;
                            if (act.MTypeId == 3)
                            {
                                trans = (FbTransaction)polis.Connection.BeginTransaction();
                                conn = (FbConnection)polis.Connection;
                            }
                            else if (act.MTypeId == 30 || act.MTypeId / 10 == 30)
                            {
                                trans = (FbTransaction)disp.Connection.BeginTransaction();
                                conn = (FbConnection)disp.Connection;
                            }
                            else
                            {
                                trans = (FbTransaction)stac.Connection.BeginTransaction();
                                conn = (FbConnection)stac.Connection;
                            }
                            dbfb.Transaction = trans;
                            dbfb.Parameters["@idcase"].Value = act.Expertises.ElementAt(i).Event.Id;
                            dbfb.Parameters["@sumv"].Direction = ParameterDirection.Output;
                            dbfb.Parameters["@polis"].Direction = ParameterDirection.Output;
                            dbfb.Parameters["@polis"].Size = 30;
                            dbfb.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                            dbfb.Parameters["@nHistory"].Size = 50;
                            dbfb.Parameters["@date_1"].Direction = ParameterDirection.Output;
                            dbfb.Parameters["@date_2"].Direction = ParameterDirection.Output;
                            dbfb.Parameters["@ds"].Direction = ParameterDirection.Output;
                            dbfb.Parameters["@ds"].Size = 30;
                            dbfb.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                            dbfb.Parameters["@usl_ok"].Size = 50;
                            dbfb.Parameters["@dr"].Direction = ParameterDirection.Output;
                            try
                            {
                                // The Firebird procedure is read as a result set rather than
                                // through output parameter values.
                                FbDataReader dbr = dbfb.ExecuteReader();
                                while (dbr.Read())
                                {
                                    // Column 6 (zero-based) is taken, which is the position
                                    // @usl_ok holds among the declared outputs. If several rows
                                    // come back, the last one's value wins.
                                    listreason[i] = Convert.ToString(dbr[6]);
                                }
                                dbr.Close();
                                dbfb.Transaction.Commit();
                            }
                            catch (Exception exp)
                            {
                                // A failure for one case is shown to the user and the loop moves
                                // on. That case's listreason entry stays null, so its reason cell
                                // is left empty.
                                MessageBox.Show(exp.Message);
                            }
                        }
                    }
                }

                // The second table lists the cases. Rows 1 and 2 are left as they are, and row 3
                // must exist in the template as the first data row.
                Microsoft.Office.Interop.Word.Table table = oDoc.Tables[2];
                // count1 is the current table row. Row 3 holds case 1, so the number written is
                // count1 − 2 and the array index is count1 − 3.
                Int32 count1 = 3;
                Decimal sumfin = 0;

                foreach (Expertise exp in act.Expertises)
                {
                    // sumfin accumulates fp_tp over all cases; it is not written to the document.
                    sumfin = sumfin + exp.Event.fp_tp;
                    table.Cell(count1, 1).Range.Text = (count1 - 2) + ".";
                    table.Cell(count1, 2).Range.Text = listreason[count1 - 3];
                    table.Cell(count1, 3).Range.Text = exp.Event.PolicyNumber;
                    table.Cell(count1, 4).Range.Text = exp.Event.DocNumber;
                    table.Cell(count1, 5).Range.Text = exp.Event.datestart;
                    table.Cell(count1, 6).Range.Text = exp.Event.dateend;
                    // A separate connection to the sank database is opened and disposed for every
                    // case.
                    using (var db = new DbFramework.DbWorker(sank.Current))
                    {
                        SqlCommand dbsank = (SqlCommand)db.CreateCommand();
                        // COALESCE makes the query return 0 rather than NULL when the act and case
                        // have no rows in sank.
                        dbsank.CommandText = @"select coalesce(sum(S_SUM),0) from sank 
                                                    where id_akt=@id_akt and idcase=@idcase ";
                        dbsank.Parameters.AddWithValue("@id_akt", exp.ActId);
                        dbsank.Parameters.AddWithValue("@idcase", exp.ForeignId);
                        // The sum is converted to Int32 before the comparison, so only a total
                        // that rounds to at least 1 shows fp_tp. For example, 0.40 rounds to 0 and
                        // the cell shows "0".
                        if (Convert.ToInt32(dbsank.ExecuteScalar()) > 0)
                        {
                            table.Cell(count1, 7).Range.Text = exp.Event.fp_tp.ToString("0,0.00");
                        }
                        else
                        {
                            table.Cell(count1, 7).Range.Text = "0";
                        }
                        // Code_Split returns the case's codes as one string through the
                        // 100-character output @Code_All.
                        SqlCommand dbs = (SqlCommand)db.CreateCommand();
                        dbs.CommandText = "Code_Split";
                        dbs.CommandType = CommandType.StoredProcedure;
                        dbs.Parameters.Add("@id_akt", SqlDbType.Int);
                        dbs.Parameters.Add("@idcase", SqlDbType.Int);
                        dbs.Parameters.Add("@Code_All", SqlDbType.VarChar);
                        dbs.Parameters["@id_akt"].Value = exp.ActId;
                        dbs.Parameters["@idcase"].Value = exp.ForeignId;
                        dbs.Parameters["@Code_All"].Direction = ParameterDirection.Output;
                        dbs.Parameters["@Code_All"].Size = 100;
                        dbs.ExecuteNonQuery();
                        // The threshold here is SanctionId ≥ 2, while the [4] summary counts only
                        // SanctionId > 2. Sanction 2 therefore shows codes in column 8 but is left
                        // out of [4].
                        if (exp.SanctionId >= 2)
                        {
                            table.Cell(count1, 8).Range.Text = Convert.ToString(dbs.Parameters["@Code_All"].Value);
                        }
                        else
                        {
                            table.Cell(count1, 8).Range.Text = "-";
                        }
                    }
                    // For sanction 259 on act types 1, 4, 11, 12, 22, 23 and 24, a fixed
                    // description replaces the sanction's own text in the summary list.
                    if (exp.SanctionId == 259 && (act.MTypeId == 1 || act.MTypeId == 4 || act.MTypeId == 11 || act.MTypeId == 12 || act.MTypeId == 22 || act.MTypeId == 23||act.MTypeId==24))
                    {
                        sankmeks[count1 - 3] = "Наличие незаполненных полей реестра счетов , обязательных к заполнению";
                    }
                    else
                    {
                        sankmeks[count1 - 3] = exp.Sanction.Description;
                    }
                    // sanksID stores Sanction.Id, which the found/not-found loop below matches
                    // against fixed ids.
                    sanksID[count1 - 3] = exp.Sanction.Id;
                    count1 = count1 + 1;
                    // Rows.Add appends an empty row at the end, ready for the next case. Skipping
                    // it after the last case leaves no trailing blank row: three cases fill rows
                    // 3, 4 and 5.
                    if (exp != act.Expertises.Last())
                    {
                        Object Missing = System.Reflection.Missing.Value;
                        table.Rows.Add(ref Missing);
                    }
                }

                Microsoft.Office.Interop.Word.Find wordFind22 = wordSection.Range.Find;
                findText = "[10]";
                // [10] shows the act's full sum with the same grouped two-decimal format used for
                // [5].
                replaceWithText = act.FullSumReport.ToString("0,0.00");
                wordFind22.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind23 = wordSection.Range.Find;
                findText = "[11]";
                // [11] and [12] both get the full sum less fsum and nfpsum. 10000 − 1500 − 500
                // gives "8,000.00" under an invariant culture.
                replaceWithText = (act.FullSumReport - act.fsum - act.nfpsum).ToString("0,0.00");
                wordFind23.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind24 = wordSection.Range.Find;
                findText = "[12]";
                replaceWithText = (act.FullSumReport - act.fsum - act.nfpsum).ToString("0,0.00");
                wordFind24.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind25 = wordSection.Range.Find;
                findText = "[13]";
                // [13] receives the expert's full name; a null Expert would throw here and be
                // handled by the catch below.
                replaceWithText = act.Expert.FullName;
                wordFind25.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);


                #region
                // stat1/stat2 and their short forms stat1a/stat2a are the two answers;
                // stat3..stat11 each hold the answer for one sanction id and start empty.
                string stat1 = "обнаружено";
                string stat1a = "обнаружен";
                string stat2 = "не обнаружено";
                string stat2a = "не обнаружен";
                string stat3 = "";
                string stat4 = "";
                string stat5 = "";
                string stat6 = "";
                string stat7 = "";
                string stat8 = "";
                string stat9 = "";
                string stat10 = "";
                string stat11 = "";
                string statm = "обнаружено: ";
                // resumans receives the distinct descriptions in order of first appearance, and
                // count ends as the number of distinct entries. The array is sized to the
                // expertise count, which is never smaller.
                String[] resumans = new String[act.Expertises.Count];
                int count = 0;
                foreach (string itmserv in sankmeks.Distinct())
                {
                    resumans[count] = itmserv;
                    count++;
                }
                // An act whose only case has SanctionId 1 is reported as "не обнаружено". Every
                // other act, including one with no cases, gets "обнаружено: ".
                if ((act.Expertises.Count == 1) && (act.Expertises.ElementAt(0).SanctionId == 1))
                {
                    Microsoft.Office.Interop.Word.Find wordFind26 = wordSection.Range.Find;
                    findText = "[14]";
                    replaceWithText = stat2;
                    wordFind26.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                        ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                        ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                    // In that case row 3 keeps only its reason, policy number and document number;
                    // the numbering, dates, amount and codes are blanked.
                    table.Cell(3, 1).Range.Text = "";
                    table.Cell(3, 5).Range.Text = "";
                    table.Cell(3, 6).Range.Text = "";
                    table.Cell(3, 7).Range.Text = "";
                    table.Cell(3, 8).Range.Text = "";
                }
                else
                {
                    // Any other combination of cases gets the "found" lead-in, followed in table 1
                    // by the list of distinct descriptions.
                    Microsoft.Office.Interop.Word.Find wordFind26 = wordSection.Range.Find;
                    findText = "[14]";
                    replaceWithText = statm;
                    wordFind26.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                        ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                        ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                }
                // The first table receives one row per distinct description, starting at row 1;
                // rows are appended as needed.
                Microsoft.Office.Interop.Word.Table table1 = oDoc.Tables[1];
                for (int i = 0; i < count; i++)
                {
                    // Every description except the last ends with ", ". Descriptions A, B, A give
                    // resumans = {A, B}, count = 2, and rows "A, " and "B".
                    if (i == count - 1)
                    {
                        table1.Cell(i + 1, 1).Range.Text = resumans[i];
                    }
                    else
                    {
                        table1.Cell(i + 1, 1).Range.Text = resumans[i] + ", ";
                    }
                    // No row is added after the last description, so the table ends on a filled
                    // row; with count 0 nothing is written.
                    if (i != count - 1)
                    {
                        Object Missing = System.Reflection.Missing.Value;
                        table1.Rows.Add(ref Missing);
                    }
                }
                // Each of stat3..stat11 becomes "found" when any case's sanction id matches its
                // fixed id (54, 55, 56, 57, 58, 68, 69, 70, 71 in that order). Id 58 uses the
                // short form stat1a.
                for (Int32 i = 0; i < act.Expertises.Count; i++)
                {
                    if (sanksID[i] == 54)
                    {
                        stat3 = stat1;
                    }
                    if (sanksID[i] == 55)
                    {
                        stat4 = stat1;
                    }
                    if (sanksID[i] == 56)
                    {
                        stat5 = stat1;
                    }
                    if (sanksID[i] == 57)
                    {
                        stat6 = stat1;
                    }
                    if (sanksID[i] == 58)
                    {
                        stat7 = stat1a;
                    }
                    if (sanksID[i] == 68)
                    {
                        stat8 = stat1;
                    }
                    if (sanksID[i] == 69)
                    {
                        stat9 = stat1;
                    }
                    if (sanksID[i] == 70)
                    {
                        stat10 = stat1;
                    }
                    if (sanksID[i] == 71)
                    {
                        stat11 = stat1;
                    }
                    // The not-found fill-in runs inside the loop, but a later match still
                    // overwrites it, because the matches above assign unconditionally. With no
                    // cases the loop never runs, and placeholders [15]..[23] are replaced with
                    // empty strings.
                    if (stat3 == "")
                    {
                        stat3 = stat2;
                    }
                    if (stat4 == "")
                    {
                        stat4 = stat2;
                    }
                    if (stat5 == "")
                    {
                        stat5 = stat2;
                    }
                    if (stat6 == "")
                    {
                        stat6 = stat2;
                    }
                    if (stat7 == "")
                    {
                        stat7 = stat2a;
                    }
                    if (stat8 == "")
                    {
                        stat8 = stat2;
                    }
                    if (stat9 == "")
                    {
                        stat9 = stat2;
                    }
                    if (stat10 == "")
                    {
                        stat10 = stat2;
                    }
                    if (stat11 == "")
                    {
                        stat11 = stat2;
                    }

                }

                // Placeholders [15] to [23] receive stat3 to stat11 in sequence, that is, the
                // answers for sanction ids 54 through 71 listed above.
                Microsoft.Office.Interop.Word.Find wordFind27 = wordSection.Range.Find;
                findText = "[15]";
                replaceWithText = stat3;
                wordFind27.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind28 = wordSection.Range.Find;
                findText = "[16]";
                replaceWithText = stat4;
                wordFind28.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);

                Microsoft.Office.Interop.Word.Find wordFind29 = wordSection.Range.Find;
                findText = "[17]";
                replaceWithText = stat5;
                wordFind29.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind30 = wordSection.Range.Find;
                findText = "[18]";
                replaceWithText = stat6;
                wordFind30.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind31 = wordSection.Range.Find;
                findText = "[19]";
                replaceWithText = stat7;
                wordFind31.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind32 = wordSection.Range.Find;
                findText = "[20]";
                replaceWithText = stat8;
                wordFind32.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind33 = wordSection.Range.Find;
                findText = "[21]";
                replaceWithText = stat9;
                wordFind33.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind34 = wordSection.Range.Find;
                findText = "[22]";
                replaceWithText = stat10;
                wordFind34.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                Microsoft.Office.Interop.Word.Find wordFind35 = wordSection.Range.Find;
                findText = "[23]";
                replaceWithText = stat11;
                wordFind35.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                // ExpTypeId 7 gives "повторного"; 6 and every other value keep "первичного".
                String typemek = "первичного";
                if (act.ExpTypeId == 6)
                {
                    typemek = "первичного";
                }
                else if (act.ExpTypeId == 7)
                {
                    typemek = "повторного";
                }

                Int32 chpr = 0;
                string otdel = "";
                // Only the first sank row found for the act is read; ISNULL turns a NULL
                // PARAM_GROUP into 0.
                using (var d = new DbFramework.DbWorker(sank.Current))
                {
                    SqlCommand cmd = (SqlCommand)d.CreateCommand();
                    cmd.CommandText = @"SELECT TOP 1 isnull(PARAM_GROUP,0)
                                                    FROM sank 
                                                    where ID_AKT=@id_akt";
                    cmd.Parameters.AddWithValue("@id_akt", act.Id);
                    // If the act has no sank rows ExecuteScalar returns null, Convert.ToInt32
                    // turns that into 0, and no suffix is added.
                    chpr = Convert.ToInt32(cmd.ExecuteScalar());
                }
                // PARAM_GROUP 1 and 2 add an attached or non-attached population suffix; any other
                // value adds nothing.
                if (chpr == 1)
                {
                    otdel = " по прикрепленному населению";
                }
                else if (chpr == 2)
                {
                    otdel = " по не прикрепленному населению";
                }

                Microsoft.Office.Interop.Word.Find wordFind36 = wordSection.Range.Find;
                findText = "[24]";
                // [24] is the review type followed by the optional suffix, e.g. "повторного по
                // прикрепленному населению".
                replaceWithText = typemek + otdel;
                wordFind36.Execute(ref findText, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref replaceWithText, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing);


                #endregion

            }
            catch (Exception ex)
            {
                // oDoc is null when the failure happened before or during Documents.Add, so only
                // an existing document is closed.
                if (oDoc != null)
                {
                    // status is false here, so the partly filled document is closed without
                    // saving.
                    oDoc.Close(ref status, ref oMissing, ref oMissing);
                }
                oWord.Quit(ref oMissing, ref oMissing, ref oMissing);
                oDoc = null;
                oWord = null;
                // The same exception object is rethrown to the caller after Word has been quit and
                // both references cleared.
                throw (ex);
            }
            // On success Word is only made visible; the filled document stays open and unsaved,
            // and this Word instance is left running for the user.
            oWord.Visible = true;
        }
        #endregion
    }
}
