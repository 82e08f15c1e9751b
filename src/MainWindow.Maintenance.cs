/*
 * Holds maintenance and export handlers for the main window, all working against the sank database
 * and the per-service databases (polyclinic, hospital, ambulance, dispensary). Button_Click_4
 * fills missing main-diagnosis codes in Expertises with the code returned by a get_info_sluch
 * stored procedure. SkorActs_Click copies report id and MO code from ambulance cases back into
 * sank rows with USL_OK 4. Button_Click_6 writes a Sank XML file into the Выгрузка folder, one
 * pass per report year, then calls CreateActXml for a second Act XML file and opens the folder.
 * Both Button_Click_4 and Button_Click_6 reassign the shared PolDb.Current and StacDb.Current
 * connection strings from config.xml by year, so those stay pointed at the last year processed.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DbFramework;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Win32;
using FirebirdSql.Data.Isql;
using System.Xml.Serialization;
using System.Xml;


namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Counts the matching expertises, sizes four parallel arrays to that count and fills them
        /// from a second query with the same filter. For each row it picks a database by MTypeId,
        /// calls get_info_sluch for the case, and writes the returned code into Expertises.
        /// </summary>
        void Button_Click_4(object sender, RoutedEventArgs e)
        {
            int count = 0;
            // The sank connection stays open for the whole loop, and cactupd is reused for the
            // count, the row select and every update.
            using (DbWorker dbact = new DbWorker(sank.Current))
            {
            DbCommand cactupd = dbact.CreateCommand();
             // Matches expertises that have no CodeOsnDiag and whose sank row agrees on both case
             // and act. The year threshold depends on USL_OK: 2015 onward when USL_OK is 1, 2014
             // onward otherwise.
             cactupd.CommandText = string.Format(@"SELECT count(*)c
                                                FROM Expertises e 
                                                join acts a on e.ActId=a.Id   
                                                join sank s on e.ForeignId=s.IDCASE and s.ID_AKT=a.Id
                                                where ID_REPORT!=-1 and e.CodeOsnDiag is null and (Year(DATE_REPORT)>=2015 and USL_OK=1 or Year(DATE_REPORT)>=2014 and USL_OK!=1)"
                                           );
                count = Convert.ToInt32(cactupd.ExecuteScalar());
                // Parallel arrays indexed by row: a1 holds IDCASE, a2 MTypeId, a3 the report year
                // and a4 ActID.
                int[]a1 = new int[count];
                int[] a2 = new int[count];
                int[] a3 = new int[count];
                int[] a4 = new int[count];
            cactupd.CommandText = string.Format(@"SELECT IDCASE,MTypeId,Year(DATE_REPORT),ActID
                                                FROM Expertises e 
                                                join acts a on e.ActId=a.Id   
                                                join sank s on e.ForeignId=s.IDCASE and s.ID_AKT=a.Id
                                                where ID_REPORT!=-1 and e.CodeOsnDiag is null and (Year(DATE_REPORT)>=2015 and USL_OK=1 or Year(DATE_REPORT)>=2014 and USL_OK!=1)"
                                           );
            DbDataReader dbexper = cactupd.ExecuteReader();

            int z = 0;
            while (dbexper.Read())
            {
                a1[z] = Convert.ToInt32(dbexper[0]);
                a2[z] = Convert.ToInt32(dbexper[1]);
                a3[z] = Convert.ToInt32(dbexper[2]);
                a4[z] = Convert.ToInt32(dbexper[3]);
                z = z + 1;
            }
            dbexper.Close();


            for (int i = 0; i < count; i++)
            {
                string newcode = "";
                // config.xml is reopened for every row because the connection strings depend on
                // that row's report year. For example, a3[i] = 2016 reads the keys "polconstr2016"
                // and "stacconstr2016".
                ConfigFile conf = new ConfigFile();
                conf.Open("config.xml");
                PolDb.Current.ConnectionString = conf["polconstr" + a3[i]];
                StacDb.Current.ConnectionString = conf["stacconstr" + a3[i]];

                // Only PolDb and StacDb are repointed per year; AmbDbEx and DispDb keep whatever
                // connection string they currently have. All four workers are disposed at the end
                // of each row.
                DbWorker pol = new DbWorker(PolDb.Current);
                DbWorker stac = new DbWorker(StacDb.Current);
                DbWorker amb = new DbWorker(AmbDbEx.Current);
                DbWorker disp = new DbWorker(DispDb.Current);
                using (pol)
                using (stac)
                using (amb)
                using (disp)
                {
                    // Starts and commits a transaction on the hospital connection, then chooses
                    // the connection and a new transaction by MTypeId.
                    FbTransaction tran = (FbTransaction)stac.Connection.BeginTransaction();
                    tran.Commit();
                    var connection =(FbConnection) stac.Connection;
                    // MTypeId 3 uses the polyclinic database. Values 30 and 300–309 use the
                    // dispensary database, because integer division gives 304 / 10 = 30. Every
                    // other value, including 4, falls through to the hospital database.
                    if (a2[i] == 3)
                    {
                        tran = (FbTransaction)pol.Connection.BeginTransaction();
                        connection = (FbConnection)pol.Connection;
                    }
                    else if (a2[i] == 30 || a2[i] / 10 == 30)
                    {
                        tran = (FbTransaction)disp.Connection.BeginTransaction();
                        connection = (FbConnection)disp.Connection;
                    }
                    else
                    {
                        tran =(FbTransaction) stac.Connection.BeginTransaction();
                        connection =(FbConnection) stac.Connection;
                    }

                        // The Firebird command is bound to the chosen connection and transaction.
                        // Its parameters are only declared here; their direction and size are set
                        // after the transaction is replaced below.
                        FbCommand cact = new FbCommand("get_info_sluch", connection, tran);
                        cact.CommandType = CommandType.StoredProcedure;
                        cact.Parameters.Add("@idcase", FbDbType.BigInt);
                        cact.Parameters.Add("@sumv", FbDbType.Decimal);
                        cact.Parameters.Add("@polis", FbDbType.VarChar);
                        cact.Parameters.Add("@nHistory", FbDbType.VarChar);
                        cact.Parameters.Add("@date_1", FbDbType.Date);
                        cact.Parameters.Add("@date_2", FbDbType.Date);
                        cact.Parameters.Add("@dr", FbDbType.Date);
                        cact.Parameters.Add("@ds", FbDbType.VarChar);
                        cact.Parameters.Add("@usl_ok", FbDbType.VarChar);
                        tran.Commit();

                         // Repeats the same MTypeId choice to get a fresh transaction on the same
                         // kind of connection. cact is given that transaction before it executes,
                         // and the Firebird branch commits it after reading.
                         tran = (FbTransaction)stac.Connection.BeginTransaction();
                        tran.Commit();
                         connection = (FbConnection)stac.Connection;
                                if (a2[i] == 3)
                                {
                                    tran = (FbTransaction)pol.Connection.BeginTransaction();
                                    connection = (FbConnection)pol.Connection;
                                }
                                else if (a2[i] == 30 || a2[i] / 10 == 30)
                                {
                                    tran = (FbTransaction)disp.Connection.BeginTransaction();
                                    connection = (FbConnection)disp.Connection;
                                }
                                else
                                {
                                    tran = (FbTransaction)stac.Connection.BeginTransaction();
                                    connection = (FbConnection)stac.Connection;
                                }
                        cact.Transaction = tran;

                        // Only @idcase is an input. The string outputs get explicit sizes (30 for
                        // @polis and @ds, 50 for @nHistory and @usl_ok).
                        cact.Parameters["@idcase"].Value = a1[i];
                        cact.Parameters["@sumv"].Direction = ParameterDirection.Output;
                        cact.Parameters["@polis"].Direction = ParameterDirection.Output;
                        cact.Parameters["@polis"].Size = 30;
                        cact.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                        cact.Parameters["@nHistory"].Size = 50;
                        cact.Parameters["@date_1"].Direction = ParameterDirection.Output;
                        cact.Parameters["@date_2"].Direction = ParameterDirection.Output;
                        cact.Parameters["@dr"].Direction = ParameterDirection.Output;
                        cact.Parameters["@ds"].Direction = ParameterDirection.Output;
                        cact.Parameters["@ds"].Size = 30;
                        cact.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                        cact.Parameters["@usl_ok"].Size = 50;


                        try
                        {
                            // Ambulance cases (type 4) are looked up in the ambulance database, as
                            // ActEditing does for MTypeId 4.
                            if (a2[i] == 4)
                            {
                                // The ambulance path builds its own SQL Server command with the
                                // same parameter names but different types (Int for @idcase and
                                // @nHistory, Money for @sumv, DateTime for the dates). Only @ds is
                                // read back.
                                SqlCommand camb = (SqlCommand)amb.CreateCommand();
                                camb.CommandText = "get_info_sluch";
                                camb.CommandType = CommandType.StoredProcedure;
                                camb.Parameters.Add("@idcase", SqlDbType.Int).Value = a1[i];
                                camb.Parameters.Add("@sumv", SqlDbType.Money).Direction = ParameterDirection.Output;
                                camb.Parameters.Add("@polis", SqlDbType.VarChar, 30).Direction = ParameterDirection.Output;
                                camb.Parameters.Add("@nHistory", SqlDbType.Int).Direction = ParameterDirection.Output;
                                camb.Parameters.Add("@date_1", SqlDbType.DateTime).Direction = ParameterDirection.Output;
                                camb.Parameters.Add("@date_2", SqlDbType.DateTime).Direction = ParameterDirection.Output;
                                camb.Parameters.Add("@ds", SqlDbType.VarChar, 30).Direction = ParameterDirection.Output;
                                camb.Parameters.Add("@usl_ok", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                                camb.Parameters.Add("@dr", SqlDbType.DateTime).Direction = ParameterDirection.Output;
                                camb.ExecuteNonQuery();
                                newcode = Convert.ToString(camb.Parameters["@ds"].Value);
                            }
                            else
                            {
                                // The Firebird procedure is read as a result set, and only column
                                // index 5 is kept. If several rows come back, the last one read
                                // wins.
                                FbDataReader f = cact.ExecuteReader();
                                while (f.Read())
                                {
                                    newcode = Convert.ToString(f[5]);
                                }
                                f.Close();
                                cact.Transaction.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed lookup is only reported, and the record is skipped below.
                            MessageBox.Show(ex.Message);
                        }
                        // newcode stays empty when the lookup threw, returned no row, or returned
                        // a database null, since Convert.ToString of DBNull gives an empty string.
                        // Such records are left untouched.
                        if (newcode == "")
                            continue;
                        // The update repeats "CodeOsnDiag is null", so a code already filled in is
                        // never overwritten. The parameter list is cleared first because cactupd
                        // is reused on every iteration.
                        cactupd.CommandText = "update Expertises set CodeOsnDiag=@code" + " where ForeignId=" + a1[i] + " and ActID=" + a4[i] + " and CodeOsnDiag is null";
                        cactupd.Parameters.Clear();
                        DbParameter pcode = cactupd.CreateParameter();
                        pcode.ParameterName = "@code";
                        pcode.Value = newcode;
                        cactupd.Parameters.Add(pcode);
                        cactupd.ExecuteNonQuery();
                }
            }
            }
        }
       
        /// <summary>
        /// For sank rows with S_TIP above 1 and USL_OK 4 whose report id or MCOD differs from the
        /// matching AmbDbExa case, copies the case's ReportId and MOCode into sank. Any exception
        /// ends the run with a generic message, and updates already executed stay applied.
        /// </summary>
        private void SkorActs_Click(object sender, RoutedEventArgs e)
        {
            try { 
            using (DbWorker dbverr = new DbWorker(sank.Current))
            {
            DbCommand csank = dbverr.CreateCommand();
            // Reads AmbDbExa tables by three-part names through the sank connection, joining each
            // sank row to the case with the same id as its IDCASE.
            csank.CommandText = string.Format(@"SELECT count(*)
                                                  FROM sank s join AmbDbExa.dbo.Cases c on c.id=s.IDCASE join AmbDbExa.dbo.Reports r on c.ReportId=r.Id
                                                  where S_TIP>1 and USL_OK=4 and ((s.ID_REPORT!=c.ReportId and s.IDCASE=c.id) or (s.MCOD!=c.MOCode and s.IDCASE=c.id))"
                                               );
            // The count sizes the arrays; the select below repeats the same filter so the indexes
            // line up.
            int count = Convert.ToInt32(csank.ExecuteScalar());
            int[] asank = new int[count];
            int[] bsenk = new int[count];
            int[] csank1 = new int[count];
            int a = 0;
            // Only the first three columns (case id, its ReportId and MOcode) are read; the s.*
            // columns are ignored.
            csank.CommandText = string.Format(@"SELECT c.id,c.ReportId,c.MOcode,s.*
                                                FROM sank s join AmbDbExa.dbo.Cases c on c.id = s.IDCASE join AmbDbExa.dbo.Reports r on c.ReportId = r.Id
                                                where S_TIP> 1 and USL_OK = 4 and((s.ID_REPORT != c.ReportId and s.IDCASE = c.id) or(s.MCOD != c.MOCode and s.IDCASE = c.id))"
                                                   );

            DbDataReader akt = csank.ExecuteReader();
            while (akt.Read())
            {
                // asank holds the case id, bsenk the case's report id and csank1 the case's MO
                // code as an integer.
                asank[a]= Convert.ToInt32(akt[0]);
                bsenk[a] = Convert.ToInt32(akt[1]);
                csank1[a] = Convert.ToInt32(akt[2]);
                a += 1;
            }
            akt.Close();
             a = 0;
            for (; a < count; a++)
            {
                // Each update applies to every sank row of that case with S_TIP above 1 and USL_OK
                // 4. For example, asank = 101, bsenk = 7 and csank1 = 450 produce "update sank set
                // id_report=7, mcod=450 where S_TIP> 1 and USL_OK = 4 and idcase=101".
                csank.CommandText = string.Format(@"update sank set id_report="+bsenk[a]+", mcod="+csank1[a]+ " where S_TIP> 1 and USL_OK = 4 and idcase="+ asank[a]);
                csank.ExecuteNonQuery();
            }
            }
            // Shown only after every update has run without an exception.
            MessageBox.Show("Все проверено, можно создавать акты"); 
            }
            catch
            {
                MessageBox.Show("Упс...");
            }
        }
        /// <summary>
        /// Empties or creates the Выгрузка folder and writes the Sank XML file, one pass per report
        /// year from 2019 to the period's end year. It then resets the progress display, writes the
        /// Act file through CreateActXml and opens the folder in Explorer.
        /// </summary>
        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            ConfigFile conf = new ConfigFile();
           conf.Open("config.xml");

            // The company code from the application config fills the file name and the smo filter
            // of the queries.
            var company = Convert.ToInt32(App.Current.config["company"]);
            string filename;

 

                // Every file already in Выгрузка is deleted, so after the export the folder holds
                // only this run's two files.
                if (Directory.Exists(Directory.GetCurrentDirectory() + "\\Выгрузка"))
                {
                    DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\Выгрузка");
                    foreach (FileInfo file in dir.GetFiles())
                    {
                        file.Delete();
                    }
                }
                else
                {
                    Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\Выгрузка");
                }
                // For example, begin year 2020 with the first month selected, end year 2021 with
                // the third month selected and company 5 give "Sank_2020_1-2021-3__5.xml".
                filename = "Sank_" + cmbYear.Text + "_" + Convert.ToString(comboBox3.SelectedIndex + 1) + "-" + cmbYearEnd.Text + "-" + Convert.ToString(MonthEnd.SelectedIndex + 1) + "__" + Convert.ToString(company) + ".xml";



                #region Акт МЭЭ / МЭЭ+ЭКМП

                
                // The file is written in Windows-1251 encoding and indented with one tab per
                // level.
                using (var writer = new XmlTextWriter(Directory.GetCurrentDirectory() + "\\Выгрузка\\" + filename, Encoding.GetEncoding(1251)))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 1;
                    writer.IndentChar = '\t';
                    writer.WriteStartDocument();
                    writer.WriteStartElement("ZL_LIST");

                    writer.WriteStartElement("ZGLV");
                    writer.WriteElementString("VERSION", "1");
                    // DATA holds the local time, with the month name formatted by the current
                    // culture.
                    writer.WriteElementString("DATA", DateTime.Now.ToString("dd MMMM yyyy | HH:mm:ss"));
                    writer.WriteElementString("FILENAME", filename);
                    writer.WriteEndElement();

                    int YearBeg = Convert.ToInt32(cmbYear.Text);
                    int YearEnd = Convert.ToInt32(cmbYearEnd.Text);
                    int MonthBeg = comboBox3.SelectedIndex + 1;
                    int MonthEnd1 = MonthEnd.SelectedIndex + 1;
                    // The period runs from the first day of the begin month to the day returned by
                    // Utils.getLastDayOfMonth for the end month. The strings are built in
                    // day-month-year order and parsed with the current culture's date rules.
                    string day = Convert.ToString(Utils.getLastDayOfMonth(YearEnd,MonthEnd1));
                    DateTime periode_begin = Convert.ToDateTime("01" + "-" + MonthBeg + "-" + YearBeg);
                    DateTime periode_end = Convert.ToDateTime(day + "-" + MonthEnd1 + "-" + YearEnd);
                ConfigFile conff = new ConfigFile();
                conff.Open("config.xml");

                // Each pass reopens config.xml and repoints PolDb and StacDb to that year's
                // databases, so polyclinic and hospital IDCASE lookups match the report year being
                // written. If the end year is before 2019, no pass runs and the file holds only
                // the header.
                for (int ktrz = 2019; ktrz <= periode_end.Year; ktrz++)
                {
                    conff.Open("config.xml");
                    PolDb.Current.ConnectionString = conff["polconstr" + ktrz.ToString()];
                    StacDb.Current.ConnectionString = conff["stacconstr" + ktrz.ToString()];
                    using (DbWorker polt = new DbWorker(PolDb.Current))
                    using (DbWorker stact = new DbWorker(StacDb.Current))
                    using (DbWorker ambt = new DbWorker(AmbDbEx.Current))
                    using (DbWorker disp0t = new DbWorker(DispDb.Current))
                    using (DbWorker stc0 = new DbWorker(ActsDb.Current))
                    using (DbWorker sankk = new DbWorker(sank.Current))
                    {
                        var company1 = Convert.ToInt32(App.Current.config["company"]);
                        DbCommand fcount = sankk.CreateCommand();
                        // The count spans every report year from 2019 to the end year, not just
                        // ktrz. Because ProgressBar1.Value is not reset between passes, the
                        // percentage refers to the whole export. S_TIP 2 and 3 are filtered by the
                        // act's report date, S_TIP 1 by DATE_REPORT.
                        fcount.CommandText = string.Format(@"select count(s_code)
                                                     from sank 
                                                      inner join Acts on id=id_akt
                                                    where ((actreportsdate>='{0}' and actreportsdate<='{1}' and S_TIP in (2,3)) or (DATE_REPORT>='{0}' and DATE_REPORT<='{1}' and S_TIP=1))
                                                    and id_akt is not null and id_akt<>-1 and smo={2}
                                                    and YEAR(DATE_REPORT) >=2019 and YEAR(DATE_REPORT)<={3}", periode_begin, periode_end, company1, Convert.ToString(periode_end.Year));
                        int count = Convert.ToInt32(fcount.ExecuteScalar());
                        ProgressBar1.Maximum = count;
                        DbCommand fselect = sankk.CreateCommand();
                        // The row select gets a 120-second timeout, while the count keeps the
                        // default.
                        fselect.CommandTimeout = 120;
                        // Same filter as the count but for the single year ktrz. Null sumv and
                        // param_group come out as 0.
                        fselect.CommandText = string.Format(@"select s_code,usl_ok,id_report,date_report,idcase,s_sum,s_tip,s_osn,s_com,id_akt,s_penalty,s_ist,mcod,smo,coalesce(sumv,0),coalesce(param_group,0) ,exptypeid,actreportsdate
                                                     from sank 
                                                      inner join Acts on id=id_akt
                                                    where ((actreportsdate>='{0}' and actreportsdate<='{1}' and S_TIP in (2,3)) or (DATE_REPORT>='{0}' and DATE_REPORT<='{1}' and S_TIP=1))
                                                    and id_akt is not null and id_akt<>-1 and smo={2}
                                                    and YEAR(DATE_REPORT) ={3}", periode_begin, periode_end, company1, Convert.ToString(ktrz));
                        DbDataReader dr = fselect.ExecuteReader();
                        Label1.Content = filename;
                        while (dr.Read())
                        {
                            // The handler runs on the UI thread, so a synchronous Invoke at
                            // Background priority lets higher-priority work, such as rendering,
                            // run first. This is what makes the bar and label repaint during the
                            // loop.
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                            new System.Windows.Threading.DispatcherOperationCallback(delegate
                            {
                                ProgressBar1.Value++;
                                // ProgressBar1.Value is a double, so the division is not
                                // truncated. For example, value 50 of count 200 shows 25%.
                                Label1.Content = "Файл 1 из 2 ...  Выполнено " + Convert.ToString(Math.Round(((ProgressBar1.Value / count) * 100))) + "%";
                                return null;
                            }), null);
                            writer.WriteStartElement("SANK");
                            writer.WriteElementString("S_CODE", Convert.ToString(dr[0]));
                            writer.WriteElementString("USL_OK", Convert.ToString(dr[1]));
                            writer.WriteElementString("ID_REPORT", Convert.ToString(dr[2]));
                            writer.WriteElementString("DATE_REPORT", Convert.ToString(dr[3]));
                            // dr[4] is the sank idcase. USL_OK decides which database translates
                            // it into the IDCASE element. If the lookup finds no row, or USL_OK is
                            // not one of the listed values, the SANK element is written without
                            // IDCASE.
                            int iduniq = Convert.ToInt32(dr[4]);
                            int st = Convert.ToInt32(dr[1]);
                            string str;
                            switch (st)
                            {
                                //поликлиника
                                case 3:
                                    DbCommand cpolrmis2 = polt.CreateCommand();
                                    cpolrmis2.CommandText = string.Format(@"select id_case_rmis from stattalon where id_stattalon={0}
                                                                                        ", iduniq);
                                    // Each lookup reader is closed before the next record, since
                                    // every worker issues a new command on the same connection for
                                    // every row.
                                    DbDataReader polrmisr2 = cpolrmis2.ExecuteReader();
                                    if (polrmisr2.Read())
                                    {
                                        writer.WriteElementString("IDCASE", Convert.ToString(polrmisr2[0]));
                                    }
                                    polrmisr2.Close();
                                    break;
                                //стационар+дневник
                                case 1:

                                case 22:
                                case 23:
                                case 24:
                                    DbCommand cstacrmis2 = stact.CreateCommand();
                                    cstacrmis2.CommandText = string.Format(@"select idcase from stacion where id_ill={0}
                                                                                        ", iduniq);
                                    DbDataReader stacrmisr2 = cstacrmis2.ExecuteReader();
                                    if (stacrmisr2.Read())
                                    {
                                        writer.WriteElementString("IDCASE", Convert.ToString(stacrmisr2[0]));
                                    }
                                    stacrmisr2.Close();
                                    break;
                                //дисп
                                case 30:
                                case 300:
                                case 301:
                                case 302:
                                case 303:
                                case 304:
                                case 307:
                                    DbCommand cdiprmis2 = disp0t.CreateCommand();
                                    cdiprmis2.CommandText = string.Format(@"select idcase from karta where idk={0}
                                                                                        ", iduniq);
                                    DbDataReader diprmisr2 = cdiprmis2.ExecuteReader();
                                    if (diprmisr2.Read())
                                    {
                                        writer.WriteElementString("IDCASE", Convert.ToString(diprmisr2[0]));
                                    }
                                    diprmisr2.Close();
                                    break;
                                //амб карта
                                case 4:
                                    DbCommand cambrmis2 = ambt.CreateCommand();
                                    cambrmis2.CommandText = string.Format(@"select idcase_rmis from cases where id={0}
                                                                                        ", iduniq);
                                    DbDataReader ambrmisr2 = cambrmis2.ExecuteReader();
                                    if (ambrmisr2.Read())
                                    {
                                        writer.WriteElementString("IDCASE", Convert.ToString(ambrmisr2[0]));
                                    }
                                    ambrmisr2.Close();
                                    break;
                            }
                            writer.WriteElementString("S_SUM", Convert.ToString(dr[5]));
                            writer.WriteElementString("S_TIP", Convert.ToString(dr[6]));
                            writer.WriteElementString("S_OSN", Convert.ToString(dr[7]));
                            str = Convert.ToString(dr[8]);
                            // Apostrophes in the comment text are replaced by spaces before
                            // writing.
                            writer.WriteElementString("S_COM", str.Replace('\'', ' '));
                            writer.WriteElementString("ID_AKT", Convert.ToString(dr[9]));
                            writer.WriteElementString("S_PENALTY", Convert.ToString(dr[10]));
                            writer.WriteElementString("S_IST", Convert.ToString(dr[11]));
                            writer.WriteElementString("MCOD", Convert.ToString(dr[12]));
                            writer.WriteElementString("SMO", Convert.ToString(dr[13]));
                            writer.WriteElementString("SUMV", Convert.ToString(dr[14]));
                            writer.WriteElementString("PARAM_GROUP", Convert.ToString(dr[15]));
                            writer.WriteElementString("EXP_TYPE", Convert.ToString(dr[16]));
                            writer.WriteElementString("ACT_REPORTS_DATE", Convert.ToString(dr[17]));

                            // Closes the SANK element opened for this record.
                            writer.WriteEndElement();
                        }

                    }
                }
                }
                // Runs after the Sank writer has been disposed. The reset makes the second file's
                // percentage start from zero.
                ProgressBar1.Value = 0;
                Label1.Content = "Ожидайте...";
                // CreateActXml writes into the Выгрузка folder created or emptied above, and
                // reuses the same period selectors and company.
                CreateActXml();
                // Opens the export folder in Windows Explorer once both files are written.
                System.Diagnostics.Process.Start("explorer.exe", "/open, " + Directory.GetCurrentDirectory() + "\\Выгрузка");


                ProgressBar1.Value = 0;
                Label1.Content = "";
                #endregion
        }



        /// <summary>
        /// Writes the second file of the sanctions export: the acts the exported sanctions belong
        /// to, for the same period and company, with their case counts and sums.
        /// </summary>
        private void CreateActXml()
        {
            // The file name follows the same pattern as the Sank file, with the prefix "Act_".
            var company = Convert.ToInt32(App.Current.config["company"]);
            string filename = "Act_" + cmbYear.Text + "_" + Convert.ToString(comboBox3.SelectedIndex + 1) + "-" + cmbYearEnd.Text + "-" + Convert.ToString(MonthEnd.SelectedIndex + 1) + "__" + Convert.ToString(company) + ".xml";
            int YearEnd = Convert.ToInt32(cmbYearEnd.Text);
            int MonthEnd1 = MonthEnd.SelectedIndex + 1;
            string day = Convert.ToString(Utils.getLastDayOfMonth(YearEnd, MonthEnd1));
            // The begin date is built straight from cmbYear.Text, giving the same bounds
            // Button_Click_6 used.
            DateTime periode_begin = Convert.ToDateTime("01" + "-" + (comboBox3.SelectedIndex + 1) + "-" + cmbYear.Text);
            DateTime periode_end = Convert.ToDateTime(day + "-" + MonthEnd1 + "-" + YearEnd);
            // The same sanctions as in the first file (all years from 2019 to the end year).
            string where = @"from Acts a inner join sank s on a.id=s.id_akt
                            where ((a.actreportsdate>=@p0 and a.actreportsdate<=@p1 and s.S_TIP in (2,3)) or (s.DATE_REPORT>=@p0 and s.DATE_REPORT<=@p1 and s.S_TIP=1))
                            and s.id_akt<>-1 and s.smo=@p2 and YEAR(s.DATE_REPORT)>=2019 and YEAR(s.DATE_REPORT)<=@p3";

            // Opens its own sank connection rather than reusing the one from Button_Click_6, which
            // is disposed by now.
            using (DbWorker sankk = new DbWorker(sank.Current))
            using (var writer = new XmlTextWriter(Directory.GetCurrentDirectory() + "\\Выгрузка\\" + filename, Encoding.GetEncoding(1251)))
            {
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 1;
                writer.IndentChar = '\t';
                writer.WriteStartDocument();
                writer.WriteStartElement("ZL_LIST");

                writer.WriteStartElement("ZGLV");
                writer.WriteElementString("VERSION", "1");
                writer.WriteElementString("DATA", DateTime.Now.ToString("dd MMMM yyyy | HH:mm:ss"));
                writer.WriteElementString("FILENAME", filename);
                writer.WriteEndElement();

                DbCommand fcount = sankk.CreateCommand();
                // SetCommandText receives SQL with the @p0–@p3 placeholders and, in that order,
                // the period start, period end, company and end year. Counting distinct act ids
                // matches the one ACT element per group written below.
                SetCommandText(fcount, "select count(distinct a.id) " + where, periode_begin, periode_end, company, periode_end.Year);
                int count = Convert.ToInt32(fcount.ExecuteScalar());
                ProgressBar1.Maximum = count;
                DbCommand fselect = sankk.CreateCommand();
                fselect.CommandTimeout = 120;
                // Groups the sanctions by act, so each act yields one row with its sanction count
                // and totals. For example, an act with three sanctions of 100, 200 and 0 gives
                // CASES 3 and S_SUM 300.
                SetCommandText(fselect, @"select a.id,a.actnumber,a.datestarts,a.month,a.year,a.actreportsdate,a.medorgcode,a.exptypeid,a.mtypeid,a.expertid,a.reasonid,
                                        count(s.s_code),sum(s.s_sum),sum(s.s_penalty) " + where + @"
                                        group by a.id,a.actnumber,a.datestarts,a.month,a.year,a.actreportsdate,a.medorgcode,a.exptypeid,a.mtypeid,a.expertid,a.reasonid",
                                        periode_begin, periode_end, company, periode_end.Year);
                Label1.Content = filename;
                using (DbDataReader dr = fselect.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Same repaint technique as the Sank loop, with the label showing progress
                        // of the second file.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Windows.Threading.DispatcherOperationCallback(delegate
                        {
                            ProgressBar1.Value++;
                            Label1.Content = "Файл 2 из 2 ...  Выполнено " + Convert.ToString(Math.Round(((ProgressBar1.Value / count) * 100))) + "%";
                            return null;
                        }), null);
                        writer.WriteStartElement("ACT");
                        writer.WriteElementString("ID_AKT", Convert.ToString(dr[0]));
                        writer.WriteElementString("NUM_AKT", Convert.ToString(dr[1]));
                        writer.WriteElementString("DATE_STARTS", Convert.ToString(dr[2]));
                        writer.WriteElementString("MONTH", Convert.ToString(dr[3]));
                        writer.WriteElementString("YEAR", Convert.ToString(dr[4]));
                        writer.WriteElementString("ACT_REPORTS_DATE", Convert.ToString(dr[5]));
                        writer.WriteElementString("MCOD", Convert.ToString(dr[6]));
                        // SMO is written from the configured company, which equals s.smo for every
                        // row because of the filter.
                        writer.WriteElementString("SMO", Convert.ToString(company));
                        writer.WriteElementString("EXP_TYPE", Convert.ToString(dr[7]));
                        // The USL_OK element is filled from the act's mtypeid.
                        writer.WriteElementString("USL_OK", Convert.ToString(dr[8]));
                        writer.WriteElementString("EXPERT", Convert.ToString(dr[9]));
                        writer.WriteElementString("REASON", Convert.ToString(dr[10]));
                        writer.WriteElementString("CASES", Convert.ToString(dr[11]));
                        writer.WriteElementString("S_SUM", Convert.ToString(dr[12]));
                        writer.WriteElementString("S_PENALTY", Convert.ToString(dr[13]));
                        writer.WriteEndElement();
                    }
                }
            }
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            // Sets the progress bar to a fixed 50, independent of its Maximum.
            ProgressBar1.Value = 50;
        }


        private void Button_Click_7(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            // DateView is built from begin month, begin year, end month and end year, in that
            // order. Months come from the combo box indexes plus one, and years are parsed from
            // the combo box text.
            DataContext = new DateView(comboBox3.SelectedIndex + 1, Convert.ToInt32(cmbYear.Text), MonthEnd.SelectedIndex + 1, Convert.ToInt32(cmbYearEnd.Text));
            // Colors the button returned by getButton() light green and hides the label returned
            // by getLabel().
            getButton().Background = System.Windows.Media.Brushes.LightGreen;
            getLabel().Visibility = Visibility.Hidden;
        }
    }
}
