/*
 * Loads, for each act, the event and sanction details of its expertises from two databases: the
 * sank store opened through sank.Current, and this class's own database, queried by stored
 * procedure. The act's sank rows are read first and decide the path: an id_report of -1 fills
 * events straight from sank joined with nPresentRep, while any other value seeds each event with a
 * placeholder or a summed sank row. Those events are then completed from get_info_sluch and given
 * a sanction id. Both workers are opened per act, and each sank reader is closed before the next
 * command runs on that connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using DbFramework;
using Dapper;

namespace ActsExpertise
{
    /// <summary>
    /// Database access class built on SqlDbBase; its command creation and connection come from the
    /// base class and DbWorker.
    /// </summary>
    class AmbDbEx : SqlDbBase
    {
        /// <summary>
        /// Shared instance that callers use instead of creating their own.
        /// </summary>
        public static AmbDbEx Current = new AmbDbEx();

        /// <summary>
        /// Adds a named parameter to any provider's command. A null value becomes DBNull.Value, so
        /// the provider sends SQL NULL instead of leaving the value unset.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Fills Event, SanctionId and, for some expert types, FullSumReport and FullCountReport on
        /// each act in place. Every read goes to the database; nothing is cached between acts.
        /// </summary>
        public void LoadEvents(IEnumerable<Act> acts)
        {
            foreach (var act in acts)
            {
                // A new pair of workers is created per act and disposed at the end of that act's
                // iteration.
                using (var sankReader = new DbWorker(sank.Current))
                {
                    using (var sqlReader = new DbWorker(this))
                    {


                        // date_1 is built as "YearEnd-MonthEnd-lastDay", for example "Y-2-28" for
                        // month 2 of a non-leap year Y. It closes the act's inclusive report-date
                        // range.
                        string mastDayOfMonth = Convert.ToString(Utils.getLastDayOfMonth(act.YearEnd, act.MonthEnd));
                        DateTime date_1 = Convert.ToDateTime(
                            act.YearEnd + "-" + act.MonthEnd + "-" + mastDayOfMonth);
                        // date_2 is the first day of the act's starting month. Every sank query
                        // filters DATE_REPORT between date_2 and date_1, both ends included.
                        DateTime date_2 = Convert.ToDateTime(act.Year + "-" + act.Month + "-1");


                        // Defaults used when the act has no sank rows. mcodp and id_report stay 0
                        // in that case, and a zero mcodp later selects the placeholder paths.
                        int mcodp = 0;
                        int id_report = 0;
                        int usl_ok = 0;
                        int snct = 0;
                        int s_owner = 0;
                        decimal sr = 0;
                        string polis = "";
                        string s_history = "";
                        string uslok = "";
                        string diag = "";
                        DateTime d_date1 = new DateTime();
                        DateTime d_date2 = new DateTime();
                        // Initial source value: 2 for owner id 45 and 1 otherwise. It is replaced
                        // by S_IST if the query below returns any row.
                        if (act.OwnerId == 45)
                        {
                            snct = 2;
                        }
                        else
                        {
                            snct = 1;
                        }

                        // For expert type 7 the owner passed to get_info_schet as @smo is 0, not
                        // the act's owner id.
                        if (act.ExpTypeId == 7)
                        {
                            s_owner = 0;
                        }
                        else
                        {
                            s_owner = act.OwnerId;
                        }

                        DateTime date_ref = act.DateStarts;




                        DbCommand cmd = sankReader.CreateCommand();

                        // Grouping returns one row per distinct report, organization, date,
                        // condition and source. The loop keeps only the last row read, so with
                        // several groups the values come from whichever group the server returns
                        // last.
                        cmd.CommandText = @"select ID_REPORT,MCOD,DATE_REPORT,USL_OK,S_IST  
                                                    FROM sank 
                                                    where ID_AKT=@id_akt 
                                                    group by ID_REPORT,MCOD,DATE_REPORT,USL_OK,S_IST";
                        AddParameter(cmd, "@id_akt", act.Id);

                        DbDataReader reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            id_report = Convert.ToInt32(reader[0]);
                            mcodp = Convert.ToInt32(reader[1]);
                            DateTime dsdate = Convert.ToDateTime(reader[2]);
                            usl_ok = Convert.ToInt32(reader[3]);
                            snct = Convert.ToInt32(reader[4]);

                        }
                        // The reader is closed here because further commands run on the same sank
                        // connection, and an open reader would block them.
                        reader.Close();
                        
                        // is_pd is set only for MTypeId 4 with expert type 6 or 7, and otherwise
                        // stays 0. ExecuteScalar returns null when there are no rows, and
                        // Convert.ToInt32 turns that into 0. Any value other than 1 or 2 then
                        // falls back to 2 when s_owner is 45, and to 1 otherwise. Because s_owner
                        // is 0 for type 7, type 7 always falls back to 1.
                        int is_pd = 0;
                        if (act.MTypeId == 4)
                        {
                            if (act.ExpTypeId == 6 || act.ExpTypeId == 7)
                            {
                                DbCommand cmd1 = sankReader.CreateCommand();
                                cmd1.CommandText = @"select top 1 PARAM_GROUP  
                                                        from sank 
                                                        where ID_AKT=@id_akt";
                                AddParameter(cmd1, "@id_akt", act.Id);
                                is_pd = Convert.ToInt32(cmd1.ExecuteScalar());
                                if (is_pd != 1 && is_pd != 2)
                                {
                                    if (s_owner == 45)
                                    {
                                        is_pd = 2;
                                    }
                                    else
                                    {
                                        is_pd = 1;
                                    }
                                }
                            }
                        }
                        // The casts allow the SqlDbType overloads of Parameters.Add used for the
                        // stored procedures below.
                        SqlCommand getEventsInfoForFullCountAndSum = (SqlCommand)sqlReader.CreateCommand();
                        SqlCommand getEventsInfo = (SqlCommand)sqlReader.CreateCommand();
                        // A report id of -1 means events come from sank joined to nPresentRep, and
                        // the stored-procedure steps below are skipped for this act.
                        if (id_report == -1)
                        {
                            int i = 0;
                            string info = "";
                            foreach (var expertise in act.Expertises)
                            {

                                // Sums S_SUM per case within the act's range and source. Single()
                                // throws unless exactly one group matches each expertise's case
                                // id.
                                info = @"SELECT SNpolis,NumHistory,Sdate StartDate,Edate EndDate,sum(S_SUM) fp_tp,Diag,DATE_REPORT RepStartDate,IDCASE Id
                                    FROM sank join nPresentRep on nPresentRep.Id=sank.IDCASE
                                    where DATE_REPORT >=@date_from and DATE_REPORT<=@date_to and MCOD=@mcod  and ID_AKT=@id_akt and S_IST=@s_ist and USL_OK=@usl_ok and IDCASE=@idcase
                                    group by SNpolis,NumHistory,Sdate,Edate,Diag,DATE_REPORT,IDCASE";
                                var infoParams = new
                                {
                                    date_from = date_2,
                                    date_to = date_1,
                                    mcod = act.MedOrgCode,
                                    id_akt = act.Id,
                                    s_ist = snct,
                                    usl_ok = act.MTypeId,
                                    idcase = expertise.ForeignId
                                };
                                expertise.Event = sankReader.Connection.Query<Event>(info, infoParams).Single();

                                // Runs the same query again through a plain reader to copy column
                                // 0 (SNpolis) into PolicyNumber and column 1 (NumHistory) into
                                // DocNumber. The counter i matches the foreach position, so
                                // ElementAt(i) addresses the current expertise.
                                DbCommand cmdp = sankReader.CreateCommand();
                                cmdp.CommandText = String.Format(info);
                                AddParameter(cmdp, "@date_from", date_2);
                                AddParameter(cmdp, "@date_to", date_1);
                                AddParameter(cmdp, "@mcod", act.MedOrgCode);
                                AddParameter(cmdp, "@id_akt", act.Id);
                                AddParameter(cmdp, "@s_ist", snct);
                                AddParameter(cmdp, "@usl_ok", act.MTypeId);
                                AddParameter(cmdp, "@idcase", expertise.ForeignId);
                                DbDataReader readerp = cmdp.ExecuteReader();
                                while (readerp.Read())
                                {
                                    act.Expertises.ElementAt(i).Event.DocNumber = readerp[1].ToString();
                                    act.Expertises.ElementAt(i).Event.PolicyNumber = readerp[0].ToString();
                                }
                                readerp.Close();
                                i++;

                            }
                            continue;
                        }
                        else
                        {
                            // Only expert types 6 and 7 get the whole-report totals. For other
                            // types FullSumReport and FullCountReport are left as they were.
                            if (act.ExpTypeId == 6 || act.ExpTypeId == 7)
                            {
                                getEventsInfoForFullCountAndSum.CommandText = "get_info_schet";

                                getEventsInfoForFullCountAndSum.CommandType = CommandType.StoredProcedure;

                                // Without a sank row, the act's own organization code and MTypeId
                                // are sent. Otherwise the code and USL_OK come from the last sank
                                // row read.
                                if (mcodp == 0)
                                {
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@mcod", SqlDbType.Int).Value = act.MedOrgCode;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@date_1", SqlDbType.Date).Value = date_2;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@date_2", SqlDbType.Date).Value = date_1;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@usl_ok", SqlDbType.Int).Value = act.MTypeId;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@smo", SqlDbType.Int).Value = s_owner;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@is_mek", SqlDbType.Int).Value = 0;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@is_pd", SqlDbType.Int).Value = is_pd;

                                }
                                else
                                {
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@mcod", SqlDbType.Int).Value = mcodp;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@date_1", SqlDbType.Date).Value = date_2;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@date_2", SqlDbType.Date).Value = date_1;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@usl_ok", SqlDbType.Int).Value = usl_ok;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@smo", SqlDbType.Int).Value = s_owner;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@is_mek", SqlDbType.Int).Value = 0;
                                    getEventsInfoForFullCountAndSum.Parameters.Add("@is_pd", SqlDbType.Int).Value = is_pd;

                                }
                                // The procedure writes both totals into these output parameters. A
                                // NULL sum is stored as 0.
                                getEventsInfoForFullCountAndSum.Parameters.Add("@summav", SqlDbType.Money).Direction = ParameterDirection.Output;
                                getEventsInfoForFullCountAndSum.Parameters.Add("@sl_count", SqlDbType.Int).Direction = ParameterDirection.Output;


                                getEventsInfoForFullCountAndSum.ExecuteNonQuery();

                                if (getEventsInfoForFullCountAndSum.Parameters["@summav"].Value is DBNull)
                                {
                                    act.FullSumReport = 0;
                                }
                                else
                                {
                                    act.FullSumReport = Convert.ToDecimal(getEventsInfoForFullCountAndSum.Parameters["@summav"].Value);
                                }
                                act.FullCountReport = Convert.ToInt32(getEventsInfoForFullCountAndSum.Parameters["@sl_count"].Value);

                            }

                            string info1 = "";
                            // Placeholder events are used when there is no sank row or the type is
                            // 6 or 7. The quoted literals come back as unnamed columns, so Dapper
                            // maps only the aliased columns: both dates and RepStartDate are
                            // date_2, fp_tp is 0, and Id is the case id.
                            if (mcodp == 0 || act.ExpTypeId == 6 || act.ExpTypeId == 7)
                            {
                                info1 = String.Format(@"SELECT 'PolicyNumber','DocNumber',@date_rep StartDate,@date_rep EndDate,CAST(0 AS money) fp_tp,'Diag',@date_rep RepStartDate,@idcase Id");


                                foreach (var expertise in act.Expertises)
                                {
                                    // The query has no FROM, so it always returns exactly one row
                                    // carrying the case id and the act's start date.
                                    expertise.Event = sankReader.Connection.Query<Event>(info1, new { idcase = expertise.ForeignId, date_rep = date_2 }).Single();

                                }
                            }
                            else
                            {
                                // Otherwise each event gets its case's S_SUM total per report
                                // date. Single() throws if the case has no rows or more than one
                                // DATE_REPORT in range.
                                foreach (var expertise in act.Expertises)
                                {
                                    info1 = @"SELECT 'PolicyNumber','DocNumber',DATE_REPORT StartDate,DATE_REPORT EndDate,sum(S_SUM) fp_tp,'Diag',DATE_REPORT RepStartDate,IDCASE Id
                        FROM sank
                        where DATE_REPORT >=@date_from and DATE_REPORT<=@date_to and MCOD=@mcod  and ID_AKT=@id_akt and S_IST=@s_ist and USL_OK=@usl_ok and IDCASE=@idcase
                        group by DATE_REPORT ,IDCASE";
                                    var info1Params = new
                                    {
                                        date_from = date_2,
                                        date_to = date_1,
                                        mcod = act.MedOrgCode,
                                        id_akt = act.Id,
                                        s_ist = snct,
                                        usl_ok = act.MTypeId,
                                        idcase = expertise.ForeignId
                                    };
                                    expertise.Event = sankReader.Connection.Query<Event>(info1, info1Params).Single();
                                }

                            }


                            // Parameters are added once and reused for every expertise; only
                            // @idcase changes between calls.
                            getEventsInfo.CommandText = "get_info_sluch";

                            getEventsInfo.CommandType = CommandType.StoredProcedure;

                            getEventsInfo.Parameters.Add("@idcase", SqlDbType.Int);
                            getEventsInfo.Parameters.Add("@sumv", SqlDbType.Money);
                            getEventsInfo.Parameters.Add("@polis", SqlDbType.VarChar);
                            getEventsInfo.Parameters.Add("@nHistory", SqlDbType.Int);
                            getEventsInfo.Parameters.Add("@date_1", SqlDbType.DateTime);
                            getEventsInfo.Parameters.Add("@date_2", SqlDbType.DateTime);
                            getEventsInfo.Parameters.Add("@dr", SqlDbType.DateTime);
                            getEventsInfo.Parameters.Add("@ds", SqlDbType.VarChar);
                            getEventsInfo.Parameters.Add("@usl_ok", SqlDbType.VarChar);




                            for (int i = 0; i < act.Expertises.Count; i++)
                            {

                                getEventsInfo.Parameters["@idcase"].Value = act.Expertises.ElementAt(i).ForeignId;


                                // Variable-length output parameters need an explicit Size, or
                                // SqlClient rejects the call. The strings returned are cut to
                                // these lengths.
                                getEventsInfo.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                getEventsInfo.Parameters["@polis"].Direction = ParameterDirection.Output;
                                getEventsInfo.Parameters["@polis"].Size = 30;
                                getEventsInfo.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                getEventsInfo.Parameters["@nHistory"].Size = 50;
                                getEventsInfo.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                getEventsInfo.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                getEventsInfo.Parameters["@dr"].Direction = ParameterDirection.Output;
                                getEventsInfo.Parameters["@ds"].Direction = ParameterDirection.Output;
                                getEventsInfo.Parameters["@ds"].Size = 30;
                                getEventsInfo.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                getEventsInfo.Parameters["@usl_ok"].Size = 50;

                                getEventsInfo.ExecuteNonQuery();

                                // A NULL sum from the procedure becomes 0.
                                if (getEventsInfo.Parameters["@sumv"].Value is DBNull)
                                {
                                    sr = 0;
                                }
                                else
                                {
                                    sr = Convert.ToDecimal(getEventsInfo.Parameters["@sumv"].Value);
                                }

                                polis = Convert.ToString(getEventsInfo.Parameters["@polis"].Value);

                                s_history = Convert.ToString(getEventsInfo.Parameters["@nHistory"].Value);

                                // Without a sank row the event spans the whole act range (date_2
                                // to date_1) rather than the procedure's dates.
                                if (mcodp == 0)
                                {
                                    d_date1 = date_2;
                                    d_date2 = date_1;

                                }
                                else
                                {
                                    d_date1 = Convert.ToDateTime(getEventsInfo.Parameters["@date_1"].Value);
                                    d_date2 = Convert.ToDateTime(getEventsInfo.Parameters["@date_2"].Value);

                                }
                                uslok = Convert.ToString(getEventsInfo.Parameters["@usl_ok"].Value);

                                diag = Convert.ToString(getEventsInfo.Parameters["@ds"].Value);

                                // The sanction type queried is 1, or 2 for MTypeId 4 when
                                // DateStartExp falls in the year tested.
                                int owner_sanction = 1;
                                if (act.MTypeId == 4)
                                {
                                    if (act.DateStartExp.Year == 2015)
                                    {
                                        owner_sanction = 2;
                                    }
                                }
                                DateTime d_date1_2 =new DateTime();
                                
                                // Date against which sanction validity (DSsank to DEsank,
                                // open-ended when DEsank is NULL) is checked: the first of the
                                // start month for types 6 and 7, and the expert start date
                                // otherwise.
                                if (act.ExpTypeId == 6 || act.ExpTypeId == 7)
                                {
                                    d_date1_2 = Convert.ToDateTime(act.Year + "-" + act.Month + "-1");

                                }
                                else
                                {
                                    d_date1_2 = act.DateStartExp;

                                }

                                int[] numbers = new int[act.Expertises.Count];
                                // The inner query finds each case's largest S_SUM among sanctions
                                // of the given type valid on @date_sank. The outer query lists the
                                // sanction ids on rows with that sum, ordered by smallest S_CODE.
                                // ExecuteScalar takes the first row, so a tie in sum goes to the
                                // lowest code, and no match yields 0.
                                var info2 = @"
                        SELECT Sanctions.Id
                            from(
                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                    where DATE_REPORT >=@date_from and DATE_REPORT<=@date_to and MCOD=@mcod and type=@type and (@date_sank>=DSsank and (@date_sank<=DEsank or DEsank is null)) and ID_AKT=@id_akt and S_IST=@s_ist and USL_OK=@usl_ok and IDCASE=@idcase
                                    group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                            where S_SUM=ms and type=@type and (@date_sank>=DSsank and (@date_sank<=DEsank or DEsank is null))
                            group by qqq.IDCASE,Sanctions.Code,Sanctions.Id
                            order by min(S_CODE)";
                                DbCommand cmdp = sankReader.CreateCommand();
                                cmdp.CommandText = info2;
                                AddParameter(cmdp, "@date_from", date_2);
                                AddParameter(cmdp, "@date_to", date_1);
                                AddParameter(cmdp, "@mcod", act.MedOrgCode);
                                AddParameter(cmdp, "@type", owner_sanction);
                                AddParameter(cmdp, "@date_sank", d_date1_2);
                                AddParameter(cmdp, "@id_akt", act.Id);
                                AddParameter(cmdp, "@s_ist", snct);
                                AddParameter(cmdp, "@usl_ok", act.MTypeId);
                                AddParameter(cmdp, "@idcase", act.Expertises.ElementAt(i).ForeignId);
                                numbers[i] = Convert.ToInt32(cmdp.ExecuteScalar());

                                // The procedure's outputs overwrite what the earlier query put
                                // into the event. Dates follow the mcodp rule above.
                                act.Expertises.ElementAt(i).Event.DocNumber = s_history;
                                act.Expertises.ElementAt(i).Event.EndDate = d_date2;
                                act.Expertises.ElementAt(i).Event.StartDate=d_date1;

                                act.Expertises.ElementAt(i).Event.RepStartDate = d_date1;
                                act.Expertises.ElementAt(i).Event.fp_tp = sr;
                                act.Expertises.ElementAt(i).Event.Id = act.Expertises.ElementAt(i).Event.Id;
                                act.Expertises.ElementAt(i).Event.PolicyNumber = polis;
                                act.Expertises.ElementAt(i).Event.Diag = diag;
                                act.Expertises.ElementAt(i).Event.Usl_ok = uslok;
                                // Without a sank row the sanction id is fixed at 1, whatever the
                                // query returned.
                                if (mcodp == 0)
                                {
                                    act.Expertises.ElementAt(i).SanctionId = 1;
                                }
                                else
                                {
                                    act.Expertises.ElementAt(i).SanctionId = numbers[i];
                                }
                            }
                            // Without a report row the first expertise's document, policy and sum
                            // are cleared. Nothing is cleared if the act has no expertises.
                            if (mcodp == 0 && act.Expertises.Count > 0)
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
}
