/*
 * Fills the Event and sanction fields of each act's expertises from two stores: a DbWorker over
 * sank.Current, queried with plain SQL and Dapper, and Firebird connections built per act from
 * connection strings in config.xml, queried through the stored procedures get_info_schet and
 * get_info_sluch. PolDb derives from FbDbBase and exposes a shared instance, Current, whose
 * connection string LoadEvents rewrites for each act, along with the one on StacDb.Current. For
 * each act the method first reads report keys from sank. When ID_REPORT is -1, it fills events
 * from sank alone. Otherwise it totals the report through get_info_schet and fills each
 * expertise's event from get_info_sluch, on the connection for the year in which that event ends.
 * The acts passed in are changed in place, and nothing is returned.
 */
using Dapper;
using DbFramework;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
namespace ActsExpertise
{
    /// <summary>
    /// Firebird-based data access for acts; the class holds the shared instance, a parameter helper
    /// and LoadEvents.
    /// </summary>
    public class PolDb : FbDbBase
    {
        /// <summary>
        /// LoadEvents overwrites this instance's ConnectionString for each act, so after a call it
        /// holds the YearEnd string of the last act processed, and any other code using Current
        /// sees that change.
        /// </summary>
        public static PolDb Current = new PolDb();

        /// <summary>
        /// Builds parameters through the provider-neutral DbCommand API, so it works with whatever
        /// command type the sank worker creates; a null value is stored as DBNull.Value, which
        /// ADO.NET needs in order to send SQL NULL.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Acts are processed one after another, and each needs Year, Month, YearEnd, MonthEnd, Id,
        /// OwnerId, ExpTypeId, MTypeId, MedOrgCode, DateEndExp and a non-null Expertises
        /// collection, whose entries are updated in place. An exception from any query leaves this
        /// method, and the acts after it are not processed.
        /// </summary>
        public void LoadEvents(IEnumerable<Act> acts)
        {
            foreach (var act in acts)
            {
                // These two workers are replaced further down once this act's connection strings
                // are set; before that replacement only their connections are disposed.
                var worker = new DbWorker(this);

                var worker1 = new DbWorker(this);

                // config.xml is reopened for every act. Keys are built by appending the year to a
                // prefix, so a Year of N reads polconstrN and stacconstrN, and the same holds for
                // YearEnd.
                ConfigFile cf = new ConfigFile();
                cf.Open("config.xml");
                //Установить соединенеие необхоимого года
                Current.ConnectionString = cf["polconstr" + act.Year];
                StacDb.Current.ConnectionString = cf["stacconstr" + act.Year];
                // Order matters here: worker is rebuilt while the Year strings are set, and
                // worker1 is rebuilt below while the YearEnd strings are set, which ties the two
                // workers to the act's start and end year. When Year equals YearEnd, both are
                // built from the same strings.
                worker.Connection.Dispose();
                worker = new DbWorker(this);

                // From here on, the static strings hold the YearEnd values for the rest of this
                // act and until the next act replaces them.
                Current.ConnectionString = cf["polconstr" + act.YearEnd];
                StacDb.Current.ConnectionString = cf["stacconstr" + act.YearEnd];
                worker1.Connection.Dispose();
                worker1 = new DbWorker(this);
              
               
                // pol is passed as @is_pd to get_info_schet and stays 0 unless the branch below
                // reads a PARAM_GROUP. is_p is overwritten in both branches before it is used, so
                // its starting value of 45 never reaches a query.
                int pol = 0;
                int is_p = 45;
                // work runs the plain SQL and Dapper queries against sank.Current, while worker
                // and worker1 run the Firebird procedures; all three are disposed when their using
                // blocks end.
                using (var work = new DbWorker(sank.Current))
                {

                    using (worker)
                    using (worker1)
                    {

                        
                            // pol is read from sank only when MTypeId is 3 and ExpTypeId is 6 or
                            // 7. If the act has no sank rows, ExecuteScalar returns null, and
                            // Convert.ToInt32(null) gives 0, so pol stays 0.
                            if (act.MTypeId == 3)
                            {
                                if (act.ExpTypeId == 6 || act.ExpTypeId == 7)
                                {
                                    var command2 = work.CreateCommand();
                                    command2.CommandText =
                                        @"select top 1 PARAM_GROUP  
                                                        from sank 
                                                        where ID_AKT=@id_akt";
                                    AddParameter(command2, "@id_akt", act.Id);
                                    pol = Convert.ToInt32(command2.ExecuteScalar());

                                }
                            }
                          



                        // dLE is the last day of the end month and sT the first day of the start
                        // month. Both are built as year-month-day strings and parsed with
                        // Convert.ToDateTime. For example, Month 3 and MonthEnd 5, with 31
                        // returned for the last day, give sT on day 1 of month 3 and dLE on day 31
                        // of month 5. These two bounds frame every date range queried below.
                        string sDLE = Convert.ToString(Utils.getLastDayOfMonth(act.YearEnd, act.MonthEnd));                       
                        DateTime dLE = Convert.ToDateTime(act.YearEnd + "-" + act.MonthEnd + "-" + sDLE);

                        DateTime sT = Convert.ToDateTime(act.Year + "-" + act.Month + "-" + 1);

                        // These locals receive the sank report keys. If the act has no sank rows
                        // they stay 0, which sends the code into the stored-procedure branch with
                        // mcod 0.
                        int id_report = 0, mcod = 0, usl = 0, isn = 0;
                        DateTime rep_date_start;

                        decimal fp_tp = 0;
                        string PolicyNumber = "";
                        string DocNumber = "";
                        string diag = "";
                        string usl_k = "";
                        DateTime DfStart = default(DateTime);
                        DateTime DfEnd = default(DateTime);

                        // isn is only a default for S_IST. It survives only when the grouped query
                        // below returns no row; otherwise the S_IST read there replaces it.
                        if (act.OwnerId == 45)
                        {
                            isn = 2;
                        }
                        else
                        {
                            isn = 1;
                        }

                        // is_p is the value passed as @smo to get_info_schet: 0 for ExpTypeId 7,
                        // otherwise the act's OwnerId.
                        if (act.ExpTypeId == 7)//Если эксперт ЦС, то СМО определяем по таблице сан файлов
                        {
                            is_p = 0;
                        }
                        else
                        {
                            is_p = act.OwnerId;
                        }

                        // The grouped query returns one row per distinct combination of report,
                        // MCOD, report date, USL_OK and S_IST for the act. The loop keeps only the
                        // last row read, and the query sets no order, so with several combinations
                        // it is not fixed which one is kept.
                        var command = work.CreateCommand();
                        command.CommandText =
                               @"select ID_REPORT,MCOD,DATE_REPORT,USL_OK,S_IST  
                                                    FROM sank 
                                                    where ID_AKT=@id_akt 
                                                    group by ID_REPORT,MCOD,DATE_REPORT,USL_OK,S_IST";
                        AddParameter(command, "@id_akt", act.Id);
                        var dreader = command.ExecuteReader();

                        while (dreader.Read())
                        {
                            id_report = Convert.ToInt32(dreader[0]);
                            mcod = Convert.ToInt32(dreader[1]);
                            rep_date_start = Convert.ToDateTime(dreader[2]);
                            usl = Convert.ToInt32(dreader[3]);
                            isn = Convert.ToInt32(dreader[4]);

                        }
                        dreader.Close();

                        // An ID_REPORT of -1 takes the path that reads events from sank joined to
                        // nPresentRep and skips the Firebird procedures. Every other value,
                        // including 0 from an empty result, takes the stored-procedure path.
                        if (id_report == -1)
                        {
                            var counter1 = 0;
                            string query_s = "";
                            // counter1 follows the foreach position, so ElementAt(counter1) below
                            // addresses the same expertise as the loop variable.
                            foreach (Expertise expertise in act.Expertises)
                            {
                                query_s =
                                           @"SELECT SNpolis,NumHistory,Sdate StartDate,Edate EndDate,sum(S_SUM) fp_tp,Diag,DATE_REPORT RepStartDate,IDCASE Id
                                    FROM sank join nPresentRep on nPresentRep.Id=sank.IDCASE
                                    where DATE_REPORT >=@date_1 and DATE_REPORT<=@date_2 and MCOD=@mcod  and ID_AKT=@id_akt and S_IST=@s_ist and USL_OK=@usl_ok and IDCASE=@idcase
                                    group by SNpolis,NumHistory,Sdate,Edate,Diag,DATE_REPORT,IDCASE";
                                // Dapper maps columns by name, so the aliased columns fill
                                // StartDate, EndDate, fp_tp, RepStartDate and Id. Single throws
                                // unless exactly one row comes back. That means the case must fall
                                // into a single group of policy, history, dates, diagnosis and
                                // report date within the act's period.
                                expertise.Event = work.Connection.Query<Event>(query_s, new { date_1 = sT, date_2 = dLE, mcod = act.MedOrgCode, id_akt = act.Id, s_ist = isn, usl_ok = act.MTypeId, idcase = expertise.ForeignId }).Single();

                                // The same query is run again through a plain reader to copy
                                // SNpolis into PolicyNumber and NumHistory into DocNumber; if
                                // there are several rows, the last one read wins.
                                var command4 = work.CreateCommand();
                                command4.CommandText = query_s;
                                AddParameter(command4, "@date_1", sT);
                                AddParameter(command4, "@date_2", dLE);
                                AddParameter(command4, "@mcod", act.MedOrgCode);
                                AddParameter(command4, "@id_akt", act.Id);
                                AddParameter(command4, "@s_ist", isn);
                                AddParameter(command4, "@usl_ok", act.MTypeId);
                                AddParameter(command4, "@idcase", expertise.ForeignId);
                                var dreader4 = command4.ExecuteReader();
                                while (dreader4.Read())
                                {

                                    act.Expertises.ElementAt(counter1).Event.DocNumber =dreader4[1].ToString();
                                    act.Expertises.ElementAt(counter1).Event.PolicyNumber = dreader4[0].ToString();
                                }
                                dreader4.Close();
                                counter1 = counter1 + 1;

                            }

                        }
                        else
                        {
                            // cmd and cmd2 start as ordinary commands. cmd is replaced by a
                            // procedure command below, and cmd2 is replaced only when Year and
                            // YearEnd differ.
                            FbCommand cmd = (FbCommand)worker.CreateCommand();
                            FbCommand cmd1 = (FbCommand)worker.CreateCommand();
                            FbCommand cmd2 = (FbCommand)worker1.CreateCommand();
                            // tran is opened on worker's connection and tran1 on worker1's.
                            // get_info_schet runs only under tran, and both transactions are
                            // committed right after it.
                            FbTransaction tran = (FbTransaction)worker.Connection.BeginTransaction();
                            FbConnection fc = (FbConnection)worker.Connection;
                            FbTransaction tran1 = (FbTransaction)worker1.Connection.BeginTransaction();
                            FbConnection fc1 = (FbConnection)worker1.Connection;
                            {
                                // ------------------- ВЫБОРКА ------------------------------------         
                                cmd = new FbCommand("get_info_schet", fc, tran);
                                cmd.CommandType = CommandType.StoredProcedure;
                                // With mcod 0, meaning no sank report row was found, the procedure
                                // is keyed by the act's own MedOrgCode and MTypeId. Otherwise it
                                // is keyed by the MCOD and USL_OK read from sank. The dates, @smo,
                                // @is_mek set to 0 and @is_pd are the same in both cases.
                                if (mcod == 0)
                                {
                                    //----------------------- ПАРАМЕТРЫ ХП schet-----------------
                                    cmd.Parameters.Add("@mcod", FbDbType.Integer).Value = act.MedOrgCode;
                                    cmd.Parameters.Add("@date_1", FbDbType.Date).Value = sT;
                                    cmd.Parameters.Add("@date_2", FbDbType.Date).Value = dLE;
                                    cmd.Parameters.Add("@usl_ok", FbDbType.Integer).Value = act.MTypeId;
                                    cmd.Parameters.Add("@smo", FbDbType.Integer).Value = is_p;
                                    cmd.Parameters.Add("@is_mek", FbDbType.Integer).Value = 0;
                                    cmd.Parameters.Add("@is_pd", FbDbType.Integer).Value = pol;
                                }
                                else
                                {
                                    cmd.Parameters.Add("@mcod", FbDbType.Integer).Value = mcod;
                                    cmd.Parameters.Add("@date_1", FbDbType.Date).Value = sT;
                                    cmd.Parameters.Add("@date_2", FbDbType.Date).Value = dLE;
                                    cmd.Parameters.Add("@usl_ok", FbDbType.Integer).Value = usl;
                                    cmd.Parameters.Add("@smo", FbDbType.Integer).Value = is_p;
                                    cmd.Parameters.Add("@is_mek", FbDbType.Integer).Value = 0;
                                    cmd.Parameters.Add("@is_pd", FbDbType.Integer).Value = pol;
                                }
                                //----------------------- общие параметры -------------------------
                                cmd.Parameters.Add("@summav", FbDbType.Decimal);
                                // @summav and @sl_count are declared as outputs, but the totals
                                // are taken from the first two columns of the result set.
                                cmd.Parameters["@summav"].Direction = ParameterDirection.Output;
                                cmd.Parameters.Add("@sl_count", FbDbType.Integer);
                                cmd.Parameters["@sl_count"].Direction = ParameterDirection.Output;

                                // If several rows are returned, the last one sets FullSumReport
                                // and FullCountReport; if none is returned, the act keeps whatever
                                // values it already had.
                                dreader = cmd.ExecuteReader();

                                while (dreader.Read())
                                {
                                    act.FullSumReport = Convert.ToDecimal(dreader[0]);
                                    act.FullCountReport = Convert.ToInt32(dreader[1]);


                                }
                                dreader.Close();
                                tran.Commit();
                                tran1.Commit();


                                string query_s = "";
                                // With no MCOD, every expertise gets a placeholder Event. Its
                                // dates come from the period bounds, and its Id is the
                                // expertise's own case Id.
                                if (mcod == 0)
                                {

                                    // Only the aliased columns StartDate, EndDate, fp_tp,
                                    // RepStartDate and Id line up with Event properties by name;
                                    // the text fields are filled later from get_info_sluch.
                                    // Because EndDate is dLE, its year is YearEnd, which decides
                                    // the connection each expertise uses in the loop below.
                                    query_s =
                                            @"SELECT 'PolicyNumber','DocNumber',@date_1 StartDate,@date_2 EndDate,0.0 fp_tp,'Diag',@date_1 RepStartDate,@idcase Id";
                                    foreach (Expertise expertise in act.Expertises)
                                    {
                                        expertise.Event = work.Connection.Query<Event>(query_s, new { date_1 = sT, date_2 = dLE, idcase = expertise.ForeignId }).Single();
                                    }
                                }
                                else
                                {
                                    foreach (Expertise expertise in act.Expertises)
                                    {
                                        // Start, end and report dates all come from DATE_REPORT,
                                        // so the later year test on EndDate picks the connection
                                        // by report year. Single throws if the case has sank rows
                                        // on more than one DATE_REPORT in the period, or has none.
                                        query_s =
                                                    @"SELECT 'PolicyNumber','DocNumber',DATE_REPORT StartDate,DATE_REPORT EndDate,sum(S_SUM) fp_tp,'Diag',DATE_REPORT RepStartDate,IDCASE Id
                        FROM sank
                        where DATE_REPORT >=@date_1 and DATE_REPORT<=@date_2 and MCOD=@mcod  and ID_AKT=@id_akt and S_IST=@s_ist and USL_OK=@usl_ok and IDCASE=@idcase
                        group by DATE_REPORT ,IDCASE";
                                        expertise.Event = work.Connection.Query<Event>(query_s, new { date_1 = sT, date_2 = dLE, mcod = act.MedOrgCode, id_akt = act.Id, s_ist = isn, usl_ok = act.MTypeId, idcase = expertise.ForeignId }).Single();

                                    }
                                }

                                // ------------------- ВЫБОРКА информация о случаях, входящих в счет------------------------------------         
                                tran = (FbTransaction)worker.Connection.BeginTransaction();
                                fc = (FbConnection)worker.Connection;

                                // A fresh transaction is needed because tran was committed above.
                                // The parameters are declared once here; their values and
                                // directions are set for each expertise inside the loop, and
                                // @idcase is the only input.
                                cmd = new FbCommand("get_info_sluch", fc, tran);
                                cmd.CommandType = CommandType.StoredProcedure;

                                cmd.Parameters.Add("@idcase", FbDbType.Integer);
                                cmd.Parameters.Add("@sumv", FbDbType.Decimal);
                                cmd.Parameters.Add("@polis", FbDbType.VarChar);
                                cmd.Parameters.Add("@nHistory", FbDbType.VarChar);
                                cmd.Parameters.Add("@date_1", FbDbType.Date);
                                cmd.Parameters.Add("@date_2", FbDbType.Date);
                                cmd.Parameters.Add("@dr", FbDbType.Date);
                                cmd.Parameters.Add("@ds", FbDbType.VarChar);
                                cmd.Parameters.Add("@usl_ok", FbDbType.VarChar);
                                // The second procedure command, on worker1's YearEnd connection,
                                // is prepared only when the act spans two years.
                                if (act.Year != act.YearEnd)
                                {
                                    tran1 = (FbTransaction)worker1.Connection.BeginTransaction();
                                    fc1 = (FbConnection)worker1.Connection;

                                    cmd2 = new FbCommand("get_info_sluch", fc1, tran1);
                                    cmd2.CommandType = CommandType.StoredProcedure;

                                    cmd2.Parameters.Add("@idcase", FbDbType.Integer);
                                    cmd2.Parameters.Add("@sumv", FbDbType.Decimal);
                                    cmd2.Parameters.Add("@polis", FbDbType.VarChar);
                                    cmd2.Parameters.Add("@nHistory", FbDbType.VarChar);
                                    cmd2.Parameters.Add("@date_1", FbDbType.Date);
                                    cmd2.Parameters.Add("@date_2", FbDbType.Date);
                                    cmd2.Parameters.Add("@dr", FbDbType.Date);
                                    cmd2.Parameters.Add("@ds", FbDbType.VarChar);
                                    cmd2.Parameters.Add("@usl_ok", FbDbType.VarChar);
                                }
                                // Each expertise is routed by the year of its Event.EndDate: a
                                // year equal to Year uses cmd on worker, and any other year uses
                                // cmd2 on worker1. For example, with Year and YearEnd different
                                // and mcod 0, every EndDate is dLE in YearEnd, so every expertise
                                // goes to cmd2.
                                for (int littlecounter = 0; littlecounter < act.Expertises.Count; littlecounter++)
                                {
                                    if (act.Expertises.ElementAt(littlecounter).Event.EndDate.Year == act.Year)
                                    {
                                        // Each call is committed right after it runs; this check
                                        // attaches a new transaction from worker's connection
                                        // whenever the command has none.
                                        if (cmd.Transaction == null)
                                            cmd.Transaction = (FbTransaction)worker.Connection.BeginTransaction();


                                        //----------------------- ПАРАМЕТРЫ ХП-----------------
                                        cmd.Parameters["@idcase"].Value = act.Expertises.ElementAt(littlecounter).Event.Id;
                                        //-------------------Выходные парамеры-------------------------------
                                        cmd.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                        cmd.Parameters["@polis"].Direction = ParameterDirection.Output;
                                        cmd.Parameters["@polis"].Size = 30;
                                        cmd.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                        cmd.Parameters["@nHistory"].Size = 50;
                                        cmd.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                        cmd.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                        cmd.Parameters["@dr"].Direction = ParameterDirection.Output;
                                        cmd.Parameters["@ds"].Direction = ParameterDirection.Output;
                                        cmd.Parameters["@ds"].Size = 30;
                                        cmd.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                        cmd.Parameters["@usl_ok"].Size = 50;
                                        // Resetting the locals for each expertise keeps one case's
                                        // procedure output from carrying over into the next case's
                                        // Event.
                                        fp_tp = 0; PolicyNumber = ""; DocNumber = ""; DfStart = default(DateTime); DfEnd = default(DateTime); diag = ""; usl_k = "";
                                        dreader = cmd.ExecuteReader();
                                        while (dreader.Read())
                                        {
                                            // A NULL sum becomes 0. If the procedure returns no
                                            // row, the locals keep the cleared values set just
                                            // before.
                                            fp_tp = dreader[0] is DBNull ? 0m : Convert.ToDecimal(dreader[0]);
                                            PolicyNumber = Convert.ToString(dreader[1]);
                                            DocNumber = Convert.ToString(dreader[2]);
                                            // With mcod 0 the event dates are the period bounds sT
                                            // and dLE, not the procedure's. Otherwise a NULL date
                                            // becomes DateTime.MinValue, because
                                            // Convert.ToDateTime(null) returns that value.
                                            if (mcod == 0)
                                            {
                                                DfStart = sT;
                                                DfEnd = dLE;
                                            }
                                            else
                                            {
                                                DfStart = dreader[3] == DBNull.Value ? Convert.ToDateTime(null) : Convert.ToDateTime(dreader[3]);

                                                DfEnd = dreader[4] == DBNull.Value ? Convert.ToDateTime(null) : Convert.ToDateTime(dreader[4]);
                                            }
                                            diag = Convert.ToString(dreader[5]);
                                            usl_k = Convert.ToString(dreader[6]);

                                        }
                                        dreader.Close();

                                        // Committing after each expertise gives every
                                        // get_info_sluch call its own transaction.
                                        cmd.Transaction.Commit();
                                        // @type is 2 when MTypeId is 4 and 1 otherwise; in the
                                        // sanction query it is compared with the Sanctions type
                                        // column.
                                        int open_close_el = 1;
                                        if (act.MTypeId == 4)
                                        {
                                            open_close_el = 2;
                                        }
                                        // A new array is created for each expertise, and only that
                                        // expertise's slot is written and read.
                                        int[] counter_s = new int[act.Expertises.Count];
                                        var sanctioner = work.CreateCommand();
                                        // The inner query finds this case's largest S_SUM among
                                        // the act's sank rows whose sanction matches @type and is
                                        // in force on DateEndExp. The outer query returns the Ids
                                        // of sanctions on rows of that case carrying that sum,
                                        // ordered by lowest S_CODE first. ExecuteScalar keeps the
                                        // first Id; if there is no row it returns null, and the
                                        // stored value becomes 0.
                                        sanctioner.CommandText = @"
                        SELECT Sanctions.Id
                            from(
                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                    where DATE_REPORT >=@date_1 and DATE_REPORT<=@date_2 and MCOD=@mcod and type=@type and (@date_exp>=DSsank and (@date_exp<=DEsank or DEsank is null)) and ID_AKT=@id_akt and S_IST=@s_ist and USL_OK=@usl_ok and IDCASE=@idcase
                                    group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                            where S_SUM=ms and type=@type and (@date_exp>=DSsank and (@date_exp<=DEsank or DEsank is null))
                            group by qqq.IDCASE,Sanctions.Code,Sanctions.Id
                            order by min(S_CODE)";
                                        AddParameter(sanctioner, "@date_1", sT);
                                        AddParameter(sanctioner, "@date_2", dLE);
                                        AddParameter(sanctioner, "@mcod", act.MedOrgCode);
                                        AddParameter(sanctioner, "@type", open_close_el);
                                        AddParameter(sanctioner, "@date_exp", act.DateEndExp);
                                        AddParameter(sanctioner, "@id_akt", act.Id);
                                        AddParameter(sanctioner, "@s_ist", isn);
                                        AddParameter(sanctioner, "@usl_ok", act.MTypeId);
                                        AddParameter(sanctioner, "@idcase", act.Expertises.ElementAt(littlecounter).Event.Id);
                                        counter_s[littlecounter] = Convert.ToInt32(sanctioner.ExecuteScalar());
                                        // Each Event field is overwritten from the procedure
                                        // output, replacing the dates set by the earlier Dapper
                                        // step; RepStartDate takes the same value as StartDate.
                                        act.Expertises.ElementAt(littlecounter).Event.DocNumber = DocNumber;
                                        act.Expertises.ElementAt(littlecounter).Event.EndDate = DfEnd;
                                        act.Expertises.ElementAt(littlecounter).Event.StartDate = DfStart;
                                        act.Expertises.ElementAt(littlecounter).Event.RepStartDate = DfStart;
                                        act.Expertises.ElementAt(littlecounter).Event.fp_tp = fp_tp;
                                        act.Expertises.ElementAt(littlecounter).Event.Id = act.Expertises.ElementAt(littlecounter).Event.Id;
                                        act.Expertises.ElementAt(littlecounter).Event.PolicyNumber = PolicyNumber;
                                        act.Expertises.ElementAt(littlecounter).Event.Diag = diag;
                                        act.Expertises.ElementAt(littlecounter).Event.Usl_ok = usl_k;
                                        // When there is no sank report row, the sanction is fixed
                                        // at 1 and the Id looked up above is not used.
                                        if (mcod == 0)
                                        {
                                            act.Expertises.ElementAt(littlecounter).SanctionId = 1;
                                        }
                                        else
                                        {
                                            act.Expertises.ElementAt(littlecounter).SanctionId = counter_s[littlecounter];
                                        }

                                    }
                                    else
                                    {

                                        // This branch mirrors the one above on worker1, so events
                                        // that end outside Year are read from the YearEnd
                                        // connection. It depends on cmd2 having been given its
                                        // parameters above, which happens when Year and YearEnd
                                        // differ.
                                        if (cmd2.Transaction == null)
                                            cmd2.Transaction = (FbTransaction)worker1.Connection.BeginTransaction();


                                        //----------------------- ПАРАМЕТРЫ ХП-----------------
                                        cmd2.Parameters["@idcase"].Value = act.Expertises.ElementAt(littlecounter).Event.Id;
                                        //-------------------Выходные парамеры-------------------------------
                                        cmd2.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                        cmd2.Parameters["@polis"].Direction = ParameterDirection.Output;
                                        cmd2.Parameters["@polis"].Size = 30;
                                        cmd2.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                        cmd2.Parameters["@nHistory"].Size = 50;
                                        cmd2.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                        cmd2.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                        cmd2.Parameters["@dr"].Direction = ParameterDirection.Output;
                                        cmd2.Parameters["@ds"].Direction = ParameterDirection.Output;
                                        cmd2.Parameters["@ds"].Size = 30;
                                        cmd2.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                        cmd2.Parameters["@usl_ok"].Size = 50;
                                        // The same reset as in the Year branch, so output from a
                                        // case read on the other connection does not carry over.
                                        fp_tp = 0; PolicyNumber = ""; DocNumber = ""; DfStart = default(DateTime); DfEnd = default(DateTime); diag = ""; usl_k = "";
                                        dreader = cmd2.ExecuteReader();
                                        while (dreader.Read())
                                        {
                                            // A NULL sum becomes 0. If no row is returned, the
                                            // cleared values set just before remain.
                                            fp_tp = dreader[0] is DBNull ? 0m : Convert.ToDecimal(dreader[0]);
                                            PolicyNumber = Convert.ToString(dreader[1]);
                                            DocNumber = Convert.ToString(dreader[2]);
                                            // Dates follow the same rule as above: period bounds
                                            // when mcod is 0, otherwise the procedure's dates with
                                            // NULL turned into DateTime.MinValue.
                                            if (mcod == 0)
                                            {
                                                DfStart = sT;
                                                DfEnd = dLE;
                                            }
                                            else
                                            {
                                                DfStart = dreader[3] == DBNull.Value ? Convert.ToDateTime(null) : Convert.ToDateTime(dreader[3]);
                                                DfEnd = dreader[4] == DBNull.Value ? Convert.ToDateTime(null) : Convert.ToDateTime(dreader[4]);
                                            }
                                            diag = Convert.ToString(dreader[5]);
                                            usl_k = Convert.ToString(dreader[6]);

                                        }
                                        dreader.Close();

                                        // Each call on worker1 is likewise committed on its own,
                                        // and the null check above opens the next transaction.
                                        cmd2.Transaction.Commit();
                                        int open_close_el = 1;
                                        if (act.MTypeId == 4)
                                        {
                                            open_close_el = 2;
                                        }
                                        // The sanction lookup here is the same as in the Year
                                        // branch and always runs on work, whichever Firebird
                                        // connection supplied the event.
                                        int[] counter_s = new int[act.Expertises.Count];
                                        var sanctioner = work.CreateCommand();
                                        sanctioner.CommandText = @"
                        SELECT Sanctions.Id
                            from(
                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                    where DATE_REPORT >=@date_1 and DATE_REPORT<=@date_2 and MCOD=@mcod and type=@type and (@date_exp>=DSsank and (@date_exp<=DEsank or DEsank is null)) and ID_AKT=@id_akt and S_IST=@s_ist and USL_OK=@usl_ok and IDCASE=@idcase
                                    group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                            where S_SUM=ms and type=@type and (@date_exp>=DSsank and (@date_exp<=DEsank or DEsank is null))
                            group by qqq.IDCASE,Sanctions.Code,Sanctions.Id
                            order by min(S_CODE)";
                                        AddParameter(sanctioner, "@date_1", sT);
                                        AddParameter(sanctioner, "@date_2", dLE);
                                        AddParameter(sanctioner, "@mcod", act.MedOrgCode);
                                        AddParameter(sanctioner, "@type", open_close_el);
                                        AddParameter(sanctioner, "@date_exp", act.DateEndExp);
                                        AddParameter(sanctioner, "@id_akt", act.Id);
                                        AddParameter(sanctioner, "@s_ist", isn);
                                        AddParameter(sanctioner, "@usl_ok", act.MTypeId);
                                        AddParameter(sanctioner, "@idcase", act.Expertises.ElementAt(littlecounter).Event.Id);
                                        counter_s[littlecounter] = Convert.ToInt32(sanctioner.ExecuteScalar());
                                        // Fills the Event from the YearEnd procedure output in the
                                        // same way as above, with RepStartDate again set equal to
                                        // StartDate.
                                        act.Expertises.ElementAt(littlecounter).Event.DocNumber = DocNumber;
                                        act.Expertises.ElementAt(littlecounter).Event.EndDate = DfEnd;
                                        act.Expertises.ElementAt(littlecounter).Event.StartDate = DfStart;
                                        act.Expertises.ElementAt(littlecounter).Event.RepStartDate = DfStart;
                                        act.Expertises.ElementAt(littlecounter).Event.fp_tp = fp_tp;
                                        act.Expertises.ElementAt(littlecounter).Event.Id = act.Expertises.ElementAt(littlecounter).Event.Id;
                                        act.Expertises.ElementAt(littlecounter).Event.PolicyNumber = PolicyNumber;
                                        act.Expertises.ElementAt(littlecounter).Event.Diag = diag;
                                        act.Expertises.ElementAt(littlecounter).Event.Usl_ok = usl_k;
                                        // As above, mcod 0 fixes SanctionId at 1; otherwise the Id
                                        // from the lookup is stored.
                                        if (mcod == 0)
                                        {
                                            act.Expertises.ElementAt(littlecounter).SanctionId = 1;
                                        }
                                        else
                                        {
                                            act.Expertises.ElementAt(littlecounter).SanctionId = counter_s[littlecounter];
                                        }
                                    }
                                }
                                // With no MCOD, only the first expertise has its numbers and sum
                                // cleared. Nothing is cleared if the act has no expertises.
                                if (mcod == 0 && act.Expertises.Count > 0)
                                {
                                    act.Expertises.ElementAt(0).Event.DocNumber = "";
                                    act.Expertises.ElementAt(0).Event.PolicyNumber = "";
                                    act.Expertises.ElementAt(0).Event.fp_tp = 0;
                                }
                            }
                        }
                    }
                }
                // Runs once per act after the using blocks have closed, before the next act builds
                // its own workers and connection strings.
                worker.Connection.Dispose();

                worker1.Connection.Dispose();
            }

        }
    }
}
