/*
 * Fills the expertises of each act with case data and a sanction id, reading from two sources: the
 * SQL database behind sank.Current, and Firebird databases whose connection strings come from
 * config.xml by year. For each act, a grouped query on sank picks the path. When the report id is
 * -1, event rows come from sank joined with nPresentRep. Otherwise Firebird stored procedures
 * supply the report totals and case details, and a second SQL query picks the sanction. Events
 * whose end year matches the act's start year go to the start-year Firebird worker and the others
 * to the end-year worker, while the shared Current instances of PolDb and StacDb have their
 * connection strings rewritten along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using DbFramework;
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using Dapper;

namespace ActsExpertise
{
    public class StacDb : FbDbBase
    {
        /// <summary>
        /// This is the shared instance. LoadEvents overwrites its ConnectionString for each act, so
        /// after a call that processed acts it holds the end-year string of the last act.
        /// </summary>
        public static StacDb Current = new StacDb();


        /// <summary>
        /// Works act by act and writes its results into the act objects: FullSumReport and
        /// FullCountReport on the Firebird path, and the Event and SanctionId of each expertise.
        /// The config is reopened for every act, and the database workers are created per act and
        /// released within that act's iteration. The only thing that carries over between acts is
        /// the rewritten connection strings.
        /// </summary>
        public void LoadEvents(IEnumerable<Act> acts)
        {
            foreach (var act in acts)
            {
                var fbWorker = new DbWorker(this);
                var fbWorkerNext = new DbWorker(this);

                // Keys are the prefix followed by the year number, so the start year and the end
                // year of an act can select different databases.
                var config = new ConfigFile();
                config.Open("config.xml");

                PolDb.Current.ConnectionString = config["polconstr" + act.Year.ToString()];
                StacDb.Current.ConnectionString = config["stacconstr" + act.Year.ToString()];

                // The worker above was built before these strings were set. Its connection is
                // disposed and the worker is rebuilt, so it is created after the start-year
                // strings are in place.
                fbWorker.Connection.Dispose();
                fbWorker = new DbWorker(this);

                // The strings switch to the end year before the second worker is rebuilt. When
                // Year equals YearEnd, both workers are built from the same strings.
                PolDb.Current.ConnectionString = config["polconstr" + act.YearEnd.ToString()];
                StacDb.Current.ConnectionString = config["stacconstr" + act.YearEnd.ToString()];

                fbWorkerNext.Connection.Dispose();
                fbWorkerNext = new DbWorker(this);

                // This stays 0 and is only passed to get_info_schet as @is_pd.
                int is_pd = 0;

                // The value set below is what get_info_schet receives as @smo. An expertise type
                // id of 7 sends 0; any other type sends the act's owner id.
                int OwnerId = 0;
                // The SQL-side worker lives for the whole act. Both Firebird workers are disposed
                // together when the inner using block ends.
                using (var sqlWorker = new DbWorker(sank.Current)) 
                {
                    using (fbWorker)
                    using (fbWorkerNext)
                    {
                        // sluchend is the last day of the act's end month and sluchstart is the
                        // first day of its start month; together they bound the DATE_REPORT range
                        // filters and the get_info_schet date inputs. The strings are parsed with
                        // Convert.ToDateTime, so the current culture must accept the unpadded
                        // year-month-day form.
                        string lastdayofmonth = Convert.ToString(Utils.getLastDayOfMonth(act.YearEnd, act.MonthEnd));
                        DateTime sluchend = Convert.ToDateTime(act.YearEnd + "-" + act.MonthEnd + "-" + lastdayofmonth);
                        DateTime sluchstart = Convert.ToDateTime(act.Year + "-" + act.Month + "-" + 1);
                        int id_report = 0;
                        int MCOD_parent = 0;
                        int usl_ok = 0;
                        int by = 0;
                        decimal fp_tp = 0;
                        string polis = "",
                              dogovor = "", 
                              diag = "", 
                              profile = "";
                        DateTime startDate = new DateTime();
                        DateTime endDate = new DateTime();
                        // This sets the default source marker: owner id 45 gives 2 and any other
                        // owner gives 1. Any row from the report query below replaces it with
                        // S_IST.
                        if (act.OwnerId == 45)
                        {
                            by = 2;
                        }
                        else
                        {
                            by = 1;
                        }

                        if (act.ExpTypeId == 7)
                        {
                            OwnerId = 0;
                        }
                        else
                        {
                            OwnerId = act.OwnerId;
                        }

                        //Первый запрос которым определяется отчет ТФОМС или отчет СМО
                        DbCommand ssql = sqlWorker.CreateCommand();
                        // Groups the act's sank rows by report. If several groups exist, the loop
                        // keeps the values of the last one read. With no rows, id_report and
                        // MCOD_parent stay 0, which leads to the Firebird path with the act's own
                        // organisation code.
                        ssql.CommandText = @"select ID_REPORT,MCOD,DATE_REPORT,USL_OK,S_IST  
                                                    FROM sank 
                                                    where ID_AKT=@idAkt 
                                                    group by ID_REPORT,MCOD,DATE_REPORT,USL_OK,S_IST";
                        AddParameter(ssql, "@idAkt", act.Id);
                        DbDataReader dr = ssql.ExecuteReader();
                        while (dr.Read())
                        {
                            id_report = Convert.ToInt32(dr[0]);
                            MCOD_parent = Convert.ToInt32(dr[1]);
                            DateTime date_report = Convert.ToDateTime(dr[2]);
                            usl_ok = Convert.ToInt32(dr[3]);
                            by = Convert.ToInt32(dr[4]);
                        }
                        dr.Close();
                        // A report id of -1 takes the SQL-only path: event data for each expertise
                        // comes from sank joined with nPresentRep, and SanctionId and the act
                        // totals are left untouched.
                        if (id_report == -1)
                        {
                            // k counts iterations in step with the foreach, so ElementAt(k) below
                            // addresses the expertise currently being filled.
                            int k = 0;
                            string sql = "";
                            foreach (var expertise in act.Expertises)
                            {
                                // Sums S_SUM per case within the act period. It filters by the
                                // act, the source marker, MTypeId as USL_OK and the expertise's
                                // foreign id. The aliases StartDate, EndDate, fp_tp, RepStartDate
                                // and Id match the Event property names for Dapper.
                                sql = @"SELECT SNpolis,NumHistory,Sdate StartDate,Edate EndDate,sum(S_SUM) fp_tp,Diag,DATE_REPORT RepStartDate,IDCASE Id
                                    FROM sank join nPresentRep on nPresentRep.Id=sank.IDCASE
                                    where DATE_REPORT >=@date1 and DATE_REPORT<=@date2 and MCOD=@mcod  and ID_AKT=@idAkt and S_IST=@sIst and USL_OK=@uslOk and IDCASE=@idCase
                                    group by SNpolis,NumHistory,Sdate,Edate,Diag,DATE_REPORT,IDCASE";

                               
                                 // Dapper maps the row onto a new Event. Single throws unless the
                                 // filters leave exactly one group, so a case with no sank row, or
                                 // with several policy, history, date or diagnosis combinations,
                                 // stops the load.
                                 expertise.Event = sqlWorker.Connection.Query<Event>(sql, new { date1 = sluchstart, date2 = sluchend, mcod = act.MedOrgCode, idAkt = act.Id, sIst = by, uslOk = act.MTypeId, idCase = expertise.ForeignId }).Single();
                                // The same query runs again through a plain reader to copy SNpolis
                                // into PolicyNumber and NumHistory into DocNumber, since those
                                // columns are not aliased to these property names. The last row
                                // read wins.
                                DbCommand sslqq = sqlWorker.CreateCommand();
                                sslqq.CommandText = String.Format(sql);
                                AddParameter(sslqq, "@date1", sluchstart);
                                AddParameter(sslqq, "@date2", sluchend);
                                AddParameter(sslqq, "@mcod", act.MedOrgCode);
                                AddParameter(sslqq, "@idAkt", act.Id);
                                AddParameter(sslqq, "@sIst", by);
                                AddParameter(sslqq, "@uslOk", act.MTypeId);
                                AddParameter(sslqq, "@idCase", expertise.ForeignId);
                                DbDataReader drr = sslqq.ExecuteReader();
                                while (drr.Read())
                                {
                                    act.Expertises.ElementAt(k).Event.DocNumber = drr[1].ToString();
                                    act.Expertises.ElementAt(k).Event.PolicyNumber = drr[0].ToString();
                                }
                                drr.Close();
                                k++;
                            }
                        }

                        else
                        {

                            FbCommand fbCommand = (FbCommand)fbWorker.CreateCommand();
                            FbCommand cmdNext = (FbCommand)fbWorker.CreateCommand();
                            FbCommand nextFbWorkerCommand = (FbCommand)fbWorkerNext.CreateCommand();
                            // Transactions are opened on both Firebird connections; get_info_schet
                            // runs in tran, and both are committed right after its totals are
                            // read.
                            FbTransaction tran = (FbTransaction)fbWorker.Connection.BeginTransaction();
                            FbConnection connect = (FbConnection)fbWorker.Connection;
                            FbTransaction tranNext = (FbTransaction)fbWorkerNext.Connection.BeginTransaction();
                            FbConnection connectNext = (FbConnection)fbWorkerNext.Connection;
                            fbCommand = new FbCommand("get_info_schet", connect, tran);
                            fbCommand.CommandType = CommandType.StoredProcedure;
                            // Without a parent code from the report query, get_info_schet is
                            // called with the act's own organisation code and MTypeId; otherwise
                            // it gets the report's MCOD and USL_OK. The other inputs are the same
                            // in both branches.
                            if (MCOD_parent == 0)
                            {
                                fbCommand.Parameters.Add("@mcod", FbDbType.Integer).Value = act.MedOrgCode;        // Входной параметр ЛПУ
                                fbCommand.Parameters.Add("@date_1", FbDbType.Date).Value = sluchstart;           // Входной параметр Дата1
                                fbCommand.Parameters.Add("@date_2", FbDbType.Date).Value = sluchend;           // Входной параметр Дата2
                                fbCommand.Parameters.Add("@usl_ok", FbDbType.Integer).Value = act.MTypeId;           // Входной параметр код условия лечения
                                fbCommand.Parameters.Add("@smo", FbDbType.Integer).Value = OwnerId;
                                fbCommand.Parameters.Add("@is_mek", FbDbType.Integer).Value = 0;
                                fbCommand.Parameters.Add("@is_pd", FbDbType.Integer).Value = is_pd;
                            }
                            else
                            {
                                fbCommand.Parameters.Add("@mcod", FbDbType.Integer).Value = MCOD_parent;        // Входной параметр ЛПУ
                                fbCommand.Parameters.Add("@date_1", FbDbType.Date).Value = sluchstart;           // Входной параметр Дата1
                                fbCommand.Parameters.Add("@date_2", FbDbType.Date).Value = sluchend;           // Входной параметр Дата2
                                fbCommand.Parameters.Add("@usl_ok", FbDbType.Integer).Value = usl_ok;           // Входной параметр код условия лечения
                                fbCommand.Parameters.Add("@smo", FbDbType.Integer).Value = OwnerId;
                                fbCommand.Parameters.Add("@is_mek", FbDbType.Integer).Value = 0;
                                fbCommand.Parameters.Add("@is_pd", FbDbType.Integer).Value = is_pd;

                            }
                            // These are declared as outputs, but the totals are taken from the
                            // result set below, not from these parameters.
                            fbCommand.Parameters.Add("@summav", FbDbType.Decimal);
                            fbCommand.Parameters["@summav"].Direction = ParameterDirection.Output;

                            fbCommand.Parameters.Add("@sl_count", FbDbType.Integer);
                            fbCommand.Parameters["@sl_count"].Direction = ParameterDirection.Output;

                            DbDataReader reader = fbCommand.ExecuteReader();
                            while (reader.Read())
                            {
                                // Column 0 feeds FullSumReport and column 1 feeds FullCountReport,
                                // with NULL becoming 0. With several rows the last one wins; with
                                // none, the act keeps its previous totals.
                                act.FullSumReport = reader[0] == DBNull.Value ? 0 : Convert.ToDecimal(reader[0]);
                                act.FullCountReport = reader[1] == DBNull.Value ? 0 : Convert.ToInt32(reader[1]);
                            }
                            reader.Close();

                            // Both transactions end here, before the per-event transactions in the
                            // loop are opened.
                            tran.Commit();
                            tranNext.Commit();
                            {
                                // Fills Event for every expertise before the Firebird loop,
                                // because that loop reads Event.Id and Event.EndDate to choose the
                                // case and the database.
                                string sql = "";
                                if (MCOD_parent == 0)
                                {
                                    // With no parent code, one row filtered on a fixed DATE_REPORT
                                    // year is taken, independent of the act or case. StartDate is
                                    // its report date, EndDate is sluchend, RepStartDate is
                                    // sluchstart, and Id is its IDCASE. The same query with the
                                    // same parameters runs for every expertise. The quoted names
                                    // are string literals, not columns, and Single throws if no
                                    // row matches that year.
                                    sql = @"SELECT TOP 1 'PolicyNumber','DocNumber',DATE_REPORT StartDate,@date2 EndDate,sum(S_SUM) fp_tp,'Diag',@date1 RepStartDate,IDCASE Id
                                    FROM sank
                                    where YEAR(DATE_REPORT)=2015
                                    group by DATE_REPORT ,IDCASE";
                                    foreach (var expertise in act.Expertises)
                                    {

                                        expertise.Event = sqlWorker.Connection.Query<Event>(sql, new { date1 = sluchstart, date2 = sluchend }).Single();
                                    }
                                }
                                else
                                {
                                    foreach (var expertise in act.Expertises)
                                    {

                                        // With a parent code, each expertise's row is found by
                                        // act, period, source marker, MTypeId and its foreign id.
                                        // StartDate, EndDate and RepStartDate all come from
                                        // DATE_REPORT, and Single requires exactly one distinct
                                        // report date for the case in the period. The literal
                                        // columns leave policy, document and diagnosis to the
                                        // Firebird loop.
                                        sql = @"SELECT 'PolicyNumber','DocNumber',DATE_REPORT StartDate,DATE_REPORT EndDate,sum(S_SUM) fp_tp,'Diag',DATE_REPORT RepStartDate,IDCASE Id
                        FROM sank
                        where DATE_REPORT >=@date1 and DATE_REPORT<=@date2 and MCOD=@mcod  and ID_AKT=@idAkt and S_IST=@sIst and USL_OK=@uslOk and IDCASE=@idCase
                        group by DATE_REPORT ,IDCASE";

                                        expertise.Event = sqlWorker.Connection.Query<Event>(sql, new { date1 = sluchstart, date2 = sluchend, mcod = act.MedOrgCode, idAkt = act.Id, sIst = by, uslOk = act.MTypeId, idCase = expertise.ForeignId }).Single();
                                    }
                                }
                                // This transaction is committed at once, so the command is built
                                // without a transaction and the loop opens a new one when
                                // needed.
                                tran = (FbTransaction)fbWorker.Connection.BeginTransaction();
                                tran.Commit();

                                connect = (FbConnection)fbWorker.Connection;
                                fbCommand = new FbCommand("get_info_sluch", connect);
                                fbCommand.CommandType = CommandType.StoredProcedure;

                                // The parameters are declared once, and their directions and sizes
                                // are set inside the loop before each execution; only @idcase is
                                // an input.
                                fbCommand.Parameters.Add("@idcase", FbDbType.Integer);
                                fbCommand.Parameters.Add("@sumv", FbDbType.Decimal);
                                fbCommand.Parameters.Add("@polis", FbDbType.VarChar);
                                fbCommand.Parameters.Add("@nHistory", FbDbType.VarChar);
                                fbCommand.Parameters.Add("@date_1", FbDbType.Date);
                                fbCommand.Parameters.Add("@date_2", FbDbType.Date);
                                fbCommand.Parameters.Add("@dr", FbDbType.Date);
                                fbCommand.Parameters.Add("@ds", FbDbType.VarChar);
                                fbCommand.Parameters.Add("@usl_ok", FbDbType.VarChar);
                                // The end-year command gets its procedure and parameters only when
                                // the act spans two years; otherwise it remains the bare command
                                // created from fbWorkerNext above.
                                if (act.Year != act.YearEnd)
                                {
                                    tranNext = (FbTransaction)fbWorkerNext.Connection.BeginTransaction();
                                    tranNext.Commit();

                                    connectNext = (FbConnection)fbWorkerNext.Connection;
                                    nextFbWorkerCommand = new FbCommand("get_info_sluch", connectNext);
                                    nextFbWorkerCommand.CommandType = CommandType.StoredProcedure;

                                    nextFbWorkerCommand.Parameters.Add("@idcase", FbDbType.Integer);
                                    nextFbWorkerCommand.Parameters.Add("@sumv", FbDbType.Decimal);
                                    nextFbWorkerCommand.Parameters.Add("@polis", FbDbType.VarChar);
                                    nextFbWorkerCommand.Parameters.Add("@nHistory", FbDbType.VarChar);
                                    nextFbWorkerCommand.Parameters.Add("@date_1", FbDbType.Date);
                                    nextFbWorkerCommand.Parameters.Add("@date_2", FbDbType.Date);
                                    nextFbWorkerCommand.Parameters.Add("@dr", FbDbType.Date);
                                    nextFbWorkerCommand.Parameters.Add("@ds", FbDbType.VarChar);
                                    nextFbWorkerCommand.Parameters.Add("@usl_ok", FbDbType.VarChar);
                                }

                                // Each expertise is routed by the year of the EndDate set above: a
                                // match with act.Year uses the start-year database, and any other
                                // year uses the end-year one. With no parent code EndDate is
                                // sluchend, so when Year differs from YearEnd all those events go
                                // to the end-year database.
                                for (int j = 0; j < act.Expertises.Count; j++)
                                {
                                    if (act.Expertises.ElementAt(j).Event.EndDate.Year == act.Year)
                                    {
                                        // Each event runs get_info_sluch in its own transaction.
                                        // The transaction is begun here when none is attached, and
                                        // it is committed and detached after the reader closes.
                                        if (fbCommand.Transaction == null)
                                        {
                                            fbCommand.Transaction = (FbTransaction)fbWorker.Connection.BeginTransaction();
                                        }
                                        fbCommand.Parameters["@idcase"].Value = act.Expertises.ElementAt(j).Event.Id;     // Входной параметр Id
                                        fbCommand.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                        fbCommand.Parameters["@polis"].Direction = ParameterDirection.Output;
                                        // VarChar outputs get an explicit Size: 30 for @polis and
                                        // @ds, and 50 for @nHistory and @usl_ok.
                                        fbCommand.Parameters["@polis"].Size = 30;
                                        fbCommand.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                        fbCommand.Parameters["@nHistory"].Size = 50;
                                        fbCommand.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                        fbCommand.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                        fbCommand.Parameters["@dr"].Direction = ParameterDirection.Output;
                                        fbCommand.Parameters["@ds"].Direction = ParameterDirection.Output;
                                        fbCommand.Parameters["@ds"].Size = 30;
                                        fbCommand.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                        fbCommand.Parameters["@usl_ok"].Size = 50;

                                        // Values are reset before each read. An event for which
                                        // the procedure returns no row then gets a zero amount,
                                        // empty strings and DateTime.MinValue dates, instead of
                                        // the previous event's data.
                                        fp_tp = 0; polis = ""; dogovor = ""; diag = ""; profile = ""; startDate = new DateTime(); endDate = new DateTime();
                                        reader = fbCommand.ExecuteReader();

                                        // Result columns map in order: 0 is the amount (NULL gives
                                        // 0), 1 the policy, 2 the document number, 3 and 4 the
                                        // start and end dates, 5 goes into diag and 6 into
                                        // profile. With several rows, the last one wins.
                                        while (reader.Read())
                                        {
                                            fp_tp = (reader[0] is DBNull) ? 0 : Convert.ToDecimal(reader[0]);
                                            polis = Convert.ToString(reader[1]);
                                            dogovor = Convert.ToString(reader[2]);
                                            // Without a parent code, the event dates are the act
                                            // period rather than the procedure's dates.
                                            if (MCOD_parent == 0)
                                            {
                                                startDate = sluchstart;
                                                endDate = sluchend;
                                            }
                                            else
                                            {
                                                // A NULL date becomes DateTime.MinValue, because
                                                // Convert.ToDateTime(null) returns it.
                                                startDate = reader[3] == DBNull.Value ? Convert.ToDateTime(null) : Convert.ToDateTime(reader[3]);
                                                endDate = reader[4] == DBNull.Value ? Convert.ToDateTime(null) :  Convert.ToDateTime(reader[4]);
                                            }
                                            diag = Convert.ToString(reader[5]);
                                            profile = Convert.ToString(reader[6]);
                                        }
                                        reader.Close();
                                        if (fbCommand.Transaction != null)
                                        {
                                            fbCommand.Transaction.Commit();
                                            fbCommand.Transaction = null;
                                        }
                                        // MTypeId 4 selects sanctions of Type 2; any other value
                                        // selects Type 1.
                                        int by_sanction = 1;
                                        if (act.MTypeId == 4)
                                        {
                                            by_sanction = 2;
                                        }

                                        // A new array is built for each event, and only slot j is
                                        // written and read.
                                        int[] SanctionId = new int[act.Expertises.Count];
                                        DbCommand sslqq = sqlWorker.CreateCommand();
                                        // The inner query takes the largest S_SUM for this case
                                        // among sank rows whose Sanctions entry has the chosen
                                        // Type and is in force at DateEndExp: on or after DSsank
                                        // and up to DEsank, or open-ended when DEsank is null. The
                                        // outer query returns the Sanctions.Id of rows carrying
                                        // that amount, ordered by their smallest S_CODE, and
                                        // ExecuteScalar keeps the first. For example, with rows of
                                        // 100, 250 and 250, the result is the Id of the 250 row
                                        // with the lower S_CODE.
                                        sslqq.CommandText = @"
                        SELECT Sanctions.Id
                            from(
                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                    where DATE_REPORT >=@date1 and DATE_REPORT<=@date2 and MCOD=@mcod and type=@type and (@dateEndExp>=DSsank and (@dateEndExp<=DEsank or DEsank is null)) and ID_AKT=@idAkt and S_IST=@sIst and USL_OK=@uslOk and IDCASE=@idCase
                                    group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                            where S_SUM=ms and type=@type and (@dateEndExp>=DSsank and (@dateEndExp<=DEsank or DEsank is null))
                            group by qqq.IDCASE,Sanctions.Code,Sanctions.Id
                            order by min(S_CODE)";
                                        AddParameter(sslqq, "@date1", sluchstart);
                                        AddParameter(sslqq, "@date2", sluchend);
                                        AddParameter(sslqq, "@mcod", act.MedOrgCode);
                                        AddParameter(sslqq, "@type", by_sanction);
                                        AddParameter(sslqq, "@sIst", by);
                                        AddParameter(sslqq, "@uslOk", act.MTypeId);
                                        AddParameter(sslqq, "@idAkt", act.Id);
                                        AddParameter(sslqq, "@idCase", act.Expertises.ElementAt(j).Event.Id);
                                        AddParameter(sslqq, "@dateEndExp", act.DateEndExp);

                                        // When no sanction matches, ExecuteScalar returns null and
                                        // Convert.ToInt32 turns it into 0.
                                        SanctionId[j] = Convert.ToInt32(sslqq.ExecuteScalar());
                                        // The procedure's values overwrite the Event filled
                                        // earlier; RepStartDate gets the same start date as
                                        // StartDate.
                                        act.Expertises.ElementAt(j).Event.DocNumber = dogovor;
                                        act.Expertises.ElementAt(j).Event.EndDate = endDate;
                                        act.Expertises.ElementAt(j).Event.StartDate = startDate;
                                        act.Expertises.ElementAt(j).Event.RepStartDate = startDate;
                                        act.Expertises.ElementAt(j).Event.fp_tp = fp_tp;
                                        act.Expertises.ElementAt(j).Event.Id = act.Expertises.ElementAt(j).Event.Id;
                                        act.Expertises.ElementAt(j).Event.PolicyNumber = polis;
                                        act.Expertises.ElementAt(j).Event.Diag = diag;
                                        act.Expertises.ElementAt(j).Event.Usl_ok = profile;
                                        // Without a parent code, every expertise gets SanctionId 1
                                        // and the query result is not used.
                                        if (MCOD_parent == 0)
                                        {
                                            act.Expertises.ElementAt(j).SanctionId = 1;
                                        }
                                        else
                                        {
                                            act.Expertises.ElementAt(j).SanctionId = SanctionId[j];
                                        }
                                    }
                                    else
                                    {

                                        // Mirrors the start-year branch on the end-year
                                        // connection, with its own transaction per event and the
                                        // same resets, column order, sanction type rule and
                                        // sanction query.
                                        if (nextFbWorkerCommand.Transaction == null)
                                        {
                                            nextFbWorkerCommand.Transaction = (FbTransaction)fbWorkerNext.Connection.BeginTransaction();
                                        }
                                        nextFbWorkerCommand.Parameters["@idcase"].Value = act.Expertises.ElementAt(j).Event.Id;     // Входной параметр Id
                                        nextFbWorkerCommand.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                        nextFbWorkerCommand.Parameters["@polis"].Direction = ParameterDirection.Output;
                                        nextFbWorkerCommand.Parameters["@polis"].Size = 30;
                                        nextFbWorkerCommand.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                        nextFbWorkerCommand.Parameters["@nHistory"].Size = 50;
                                        nextFbWorkerCommand.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                        nextFbWorkerCommand.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                        nextFbWorkerCommand.Parameters["@dr"].Direction = ParameterDirection.Output;
                                        nextFbWorkerCommand.Parameters["@ds"].Direction = ParameterDirection.Output;
                                        nextFbWorkerCommand.Parameters["@ds"].Size = 30;
                                        nextFbWorkerCommand.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                        nextFbWorkerCommand.Parameters["@usl_ok"].Size = 50;

                                        fp_tp = 0; polis = ""; dogovor = ""; diag = ""; profile = ""; startDate = new DateTime(); endDate = new DateTime();
                                        reader = nextFbWorkerCommand.ExecuteReader();

                                        while (reader.Read())
                                        {
                                            fp_tp = (reader[0] is DBNull) ? 0 : Convert.ToDecimal(reader[0]);
                                            polis = Convert.ToString(reader[1]);
                                            dogovor = Convert.ToString(reader[2]);
                                            if (MCOD_parent == 0)
                                            {
                                                startDate = sluchstart;
                                                endDate = sluchend;
                                            }
                                            else
                                            {
                                                // As in the start-year branch, a NULL date becomes
                                                // DateTime.MinValue.
                                                startDate = reader[3] == DBNull.Value ? Convert.ToDateTime(null) : Convert.ToDateTime(reader[3]);
                                                endDate = reader[4] == DBNull.Value ? Convert.ToDateTime(null) : Convert.ToDateTime(reader[4]);
                                            }
                                            // Column 5 goes into diag and column 6 into profile,
                                            // as in the start-year branch.
                                            diag = Convert.ToString(reader[5]);
                                            profile = Convert.ToString(reader[6]);
                                        }
                                        reader.Close();
                                        if (nextFbWorkerCommand.Transaction != null)
                                        {
                                            nextFbWorkerCommand.Transaction.Commit();
                                            nextFbWorkerCommand.Transaction = null;
                                        }
                                        int by_sanction = 1;
                                        if (act.MTypeId == 4)
                                        {
                                            by_sanction = 2;
                                        }

                                        // The parameters are the same as in the start-year branch,
                                        // so the sanction comes from the SQL side whichever
                                        // Firebird database supplied the case details.
                                        int[] SanctionId = new int[act.Expertises.Count];
                                        DbCommand sslqq = sqlWorker.CreateCommand();
                                        sslqq.CommandText = @"
                        SELECT Sanctions.Id
                            from(
                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                    where DATE_REPORT >=@date1 and DATE_REPORT<=@date2 and MCOD=@mcod and type=@type and (@dateEndExp>=DSsank and (@dateEndExp<=DEsank or DEsank is null)) and ID_AKT=@idAkt and S_IST=@sIst and USL_OK=@uslOk and IDCASE=@idCase
                                    group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                            where S_SUM=ms and type=@type and (@dateEndExp>=DSsank and (@dateEndExp<=DEsank or DEsank is null))
                            group by qqq.IDCASE,Sanctions.Code,Sanctions.Id
                            order by min(S_CODE)";
                                        AddParameter(sslqq, "@date1", sluchstart);
                                        AddParameter(sslqq, "@date2", sluchend);
                                        AddParameter(sslqq, "@mcod", act.MedOrgCode);
                                        AddParameter(sslqq, "@type", by_sanction);
                                        AddParameter(sslqq, "@sIst", by);
                                        AddParameter(sslqq, "@uslOk", act.MTypeId);
                                        AddParameter(sslqq, "@idAkt", act.Id);
                                        AddParameter(sslqq, "@idCase", act.Expertises.ElementAt(j).Event.Id);
                                        AddParameter(sslqq, "@dateEndExp", act.DateEndExp);

                                        SanctionId[j] = Convert.ToInt32(sslqq.ExecuteScalar());
                                        act.Expertises.ElementAt(j).Event.DocNumber = dogovor;
                                        act.Expertises.ElementAt(j).Event.EndDate = endDate;
                                        act.Expertises.ElementAt(j).Event.StartDate = startDate;
                                        act.Expertises.ElementAt(j).Event.RepStartDate = startDate;
                                        act.Expertises.ElementAt(j).Event.fp_tp = fp_tp;
                                        act.Expertises.ElementAt(j).Event.Id = act.Expertises.ElementAt(j).Event.Id;
                                        act.Expertises.ElementAt(j).Event.PolicyNumber = polis;
                                        act.Expertises.ElementAt(j).Event.Diag = diag;
                                        act.Expertises.ElementAt(j).Event.Usl_ok = profile;
                                        // The same rule applies as in the start-year branch: no
                                        // parent code gives SanctionId 1.
                                        if (MCOD_parent == 0)
                                        {
                                            act.Expertises.ElementAt(j).SanctionId = 1;
                                        }
                                        else
                                        {
                                            act.Expertises.ElementAt(j).SanctionId = SanctionId[j];
                                        }
                                    }
                                }
                                // Without a parent code the first expertise's document, policy and
                                // amount are cleared after the loop; nothing is cleared if the act
                                // has no expertises.
                                if (MCOD_parent == 0 && act.Expertises.Count > 0)
                                {
                                    act.Expertises.ElementAt(0).Event.DocNumber = "";
                                    act.Expertises.ElementAt(0).Event.PolicyNumber = "";
                                    act.Expertises.ElementAt(0).Event.fp_tp = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the parameter through the command itself, so it works for any DbCommand, and
        /// sends a null value as DBNull.Value, which is SQL NULL. Names are passed with their @
        /// prefix, exactly as written in the SQL text.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }
}
