/*
 * Fills the events and sanctions of each expertise on a set of acts by reading two databases. A
 * worker over sank.Current supplies the sank rows for an act, and a worker over this Firebird
 * database runs the stored procedures get_info_schet and get_info_sluch. Per act, the first report
 * row found in sank decides the path. With no row, the act's own fields are used and placeholder
 * events are created. With a row whose ID_REPORT is -1, only the sank data is read. Otherwise,
 * report totals, case details and a sanction id are read for every expertise.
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
    /// Firebird data access for acts; the class declares no state of its own beyond the shared
    /// Current instance.
    /// </summary>
    public class DispDb : FbDbBase
    {
        /// <summary>
        /// Shared instance, mutable and static, so every caller using Current works through the
        /// same object.
        /// </summary>
        public static DispDb Current = new DispDb();
        /// <summary>
        /// Changes each act and its expertises in place and returns nothing. Each act opens and
        /// disposes its own pair of workers, so connections are not shared between acts. Exceptions
        /// from Single, Convert or the database end the whole call, and acts handled earlier keep
        /// their changes.
        /// </summary>
        public void LoadEvents(IEnumerable<Act> acts)
        {
            foreach (Act act in acts)
            {
                using (var worker = new DbWorker(sank.Current))
                {
                    using (var worker2 = new DbWorker(this))
                    {
                        // Always 0 here and passed unchanged as @is_pd.
                        int PD = 0;
                        // The starting value is always overwritten by the ExpTypeId check below.
                        int SMO = 45;
                        // The period runs from day 1 of Year/Month to the last day of
                        // YearEnd/MonthEnd. For example, Year 2023, Month 3, YearEnd 2023 and
                        // MonthEnd 5 build the strings "2023-3-1" and "2023-5-" plus the value
                        // from getLastDayOfMonth, which Convert.ToDateTime then parses.
                        string LastDay = Convert.ToString(Utils.getLastDayOfMonth(act.YearEnd, act.MonthEnd));
                        DateTime EndDate = Convert.ToDateTime(act.YearEnd + "-" + act.MonthEnd + "-" + LastDay);
                        DateTime StartDate = Convert.ToDateTime(act.Year + "-" + act.Month + "-1");
                        int ReportId = 0;
                        int MedOrgCode = 0;
                        int UslOk = 0;
                        int SIst = 0;

                        decimal fp_tp = 0;
                        string PolicyNumber = "";
                        string DocNumber = "";
                        string Diag = "";
                        string Usl_ok = "";
                        DateTime StartDateReport = new DateTime();
                        DateTime EndDateReport = new DateTime();
                        // An OwnerId of 45 gives SIst 2 and any other gives 1. This is only a
                        // default, because a matching sank row overwrites it.
                        if (act.OwnerId == 45)
                        {
                            SIst = 2;
                        }
                        else
                        {
                            SIst = 1;
                        }
                        // An ExpTypeId of 7 sends 0 as @smo. Every other type sends the act's
                        // OwnerId.
                        if (act.ExpTypeId == 7)
                        {
                            SMO = 0;
                        }
                        else
                        {
                            SMO = act.OwnerId;
                        }

                        var DsAct = act.DateStarts;
                        var cmd = worker.CreateCommand();
                        // One row per distinct report of the act. If several groups come back, the
                        // loop keeps only the last row's values. If none come back, ReportId and
                        // MedOrgCode stay 0, which later selects the fallback path.
                        cmd.CommandText = "select ID_REPORT,MCOD,DATE_REPORT,USL_OK,S_IST  \r\n                                                    FROM sank \r\n                                                    where ID_AKT=@Id \r\n                                                    group by ID_REPORT,MCOD,DATE_REPORT,USL_OK,S_IST";
                        AddParameter(cmd, "@Id", act.Id);
                        var reader2 = cmd.ExecuteReader();

                        while (reader2.Read())
                        {
                            ReportId = Convert.ToInt32(reader2[0]);
                            MedOrgCode = Convert.ToInt32(reader2[1]);
                            Convert.ToDateTime(reader2[2]);
                            UslOk = Convert.ToInt32(reader2[3]);
                            SIst = Convert.ToInt32(reader2[4]);
                        }
                        reader2.Close();
                        // A report id of -1 takes a sank-only path. Each expertise's event comes
                        // from a join with nPresentRep, and the procedures and sanction lookup are
                        // skipped by the continue.
                        if (ReportId == -1)
                        {
                            // i tracks the position of exp within the foreach, so ElementAt(i)
                            // below addresses the same expertise.
                            int i = 0;
                            string sql5 = "";
                            foreach (var exp in act.Expertises)
                            {
                                sql5 = @"SELECT SNpolis,NumHistory,Sdate StartDate,Edate EndDate,sum(S_SUM) fp_tp,Diag,DATE_REPORT RepStartDate,IDCASE Id
                                    FROM sank join nPresentRep on nPresentRep.Id=sank.IDCASE
                                    where DATE_REPORT >=@StartDate and DATE_REPORT<=@EndDate and MCOD=@MedOrgCode  and ID_AKT=@Id and S_IST=@SIst and USL_OK=@MTypeId and IDCASE=@ForeignId
                                    group by SNpolis,NumHistory,Sdate,Edate,Diag,DATE_REPORT,IDCASE";
                                // Dapper binds the anonymous object's property names to the
                                // matching @ parameters, for example act.MedOrgCode to
                                // @MedOrgCode. Single throws unless exactly one grouped row
                                // matches the case.
                                exp.Event = worker.Connection.Query<Event>(sql5, new { StartDate, EndDate, act.MedOrgCode, act.Id, SIst, act.MTypeId, exp.ForeignId }).Single();

                                var commandap = worker.CreateCommand();
                                commandap.CommandText = string.Format(sql5);
                                AddParameter(commandap, "@StartDate", StartDate);
                                AddParameter(commandap, "@EndDate", EndDate);
                                AddParameter(commandap, "@MedOrgCode", act.MedOrgCode);
                                AddParameter(commandap, "@Id", act.Id);
                                AddParameter(commandap, "@SIst", SIst);
                                AddParameter(commandap, "@MTypeId", act.MTypeId);
                                AddParameter(commandap, "@ForeignId", exp.ForeignId);

                                // The same query is run again as a plain reader. Only the policy
                                // and history-number columns are copied, and if several rows come
                                // back, the last one wins.
                                var READAP = commandap.ExecuteReader();
                                while (READAP.Read())
                                {
                                    act.Expertises.ElementAt(i).Event.DocNumber = READAP[1].ToString();
                                    act.Expertises.ElementAt(i).Event.PolicyNumber = READAP[0].ToString();
                                }
                                READAP.Close();
                                i++;
                            }
                            continue;
                        }

                            var worker3 = worker2.CreateCommand();
                            FbCommand FBDB2list = (FbCommand)worker3;
                            // get_info_schet runs in its own transaction on the Firebird
                            // connection, and the transaction is committed once the reader is
                            // closed.
                            var transaction5 = (FbTransaction)worker2.Connection.BeginTransaction();
                            var connection4 = (FbConnection)worker2.Connection;
                            FbCommand oFBCommand45 = new FbCommand("get_info_schet", connection4, transaction5);
                            oFBCommand45.CommandType = CommandType.StoredProcedure;


                            // Without a sank report, the act's MedOrgCode and MTypeId are sent.
                            // Otherwise, the code and care type read from sank are sent. The
                            // period, SMO, is_mek 0 and PD are the same in both cases.
                            if (MedOrgCode == 0)
                            {
                                oFBCommand45.Parameters.Add("@mcod", FbDbType.Integer).Value = act.MedOrgCode;
                                oFBCommand45.Parameters.Add("@date_1", FbDbType.Date).Value = StartDate;
                                oFBCommand45.Parameters.Add("@date_2", FbDbType.Date).Value = EndDate;
                                oFBCommand45.Parameters.Add("@usl_ok", FbDbType.Integer).Value = act.MTypeId;
                                oFBCommand45.Parameters.Add("@smo", FbDbType.Integer).Value = SMO;
                                oFBCommand45.Parameters.Add("@is_mek", FbDbType.Integer).Value = 0;
                                oFBCommand45.Parameters.Add("@is_pd", FbDbType.Integer).Value = PD;

                            }
                            else
                            {
                                oFBCommand45.Parameters.Add("@mcod", FbDbType.Integer).Value = MedOrgCode;
                                oFBCommand45.Parameters.Add("@date_1", FbDbType.Date).Value = StartDate;
                                oFBCommand45.Parameters.Add("@date_2", FbDbType.Date).Value = EndDate;
                                oFBCommand45.Parameters.Add("@usl_ok", FbDbType.Integer).Value = UslOk;
                                oFBCommand45.Parameters.Add("@smo", FbDbType.Integer).Value = SMO;
                                oFBCommand45.Parameters.Add("@is_mek", FbDbType.Integer).Value = 0;
                                oFBCommand45.Parameters.Add("@is_pd", FbDbType.Integer).Value = PD;
                            }

                            // The output parameters are declared, but the results are taken from
                            // the reader's columns by position.
                            oFBCommand45.Parameters.Add("@summav", FbDbType.Decimal);
                            oFBCommand45.Parameters["@summav"].Direction = ParameterDirection.Output;

                            oFBCommand45.Parameters.Add("@sl_count", FbDbType.Integer);
                            oFBCommand45.Parameters["@sl_count"].Direction = ParameterDirection.Output;

                            reader2 = oFBCommand45.ExecuteReader();
                            while (reader2.Read())
                            {
                                // A NULL becomes 0. If the procedure returns several rows, the
                                // last one sets the act's totals.
                                act.FullSumReport = (reader2[0] == DBNull.Value) ? 0 : Convert.ToDecimal(reader2[0]);
                                act.FullCountReport = (reader2[1] == DBNull.Value) ? 0 : Convert.ToInt32(reader2[1]);
                            }
                            reader2.Close();
                            transaction5.Commit();

                            string sql = "";
                            if (MedOrgCode == 0)
                            {
                                // With no sank rows, each expertise gets an Event with its own
                                // case Id and the act's period. The text columns come back as
                                // literal names, and the real values are filled in from
                                // get_info_sluch below.
                                sql = @"SELECT 'PolicyNumber','DocNumber',@StartDate StartDate,@EndDate EndDate,0.0 fp_tp,'Diag',@StartDate RepStartDate,@ForeignId Id";
                                foreach (var exp in act.Expertises)
                                {
                                    exp.Event = worker.Connection.Query<Event>(sql, new { StartDate, EndDate, exp.ForeignId }).Single();
                                }
                            }
                            else
                            {
                                // For each expertise, the sank rows of the case are summed per
                                // DATE_REPORT, and that date becomes both its start and end date.
                                // Single throws if the case has no rows or has rows on more than
                                // one report date in the period.
                                foreach (var exp in act.Expertises)
                                {
                                    sql = @"SELECT 'PolicyNumber','DocNumber',DATE_REPORT StartDate,DATE_REPORT EndDate,sum(S_SUM) fp_tp,'Diag',DATE_REPORT RepStartDate,IDCASE Id
                        FROM sank
                        where DATE_REPORT >=@StartDate and DATE_REPORT<=@EndDate and MCOD=@MedOrgCode  and ID_AKT=@Id and S_IST=@SIst and USL_OK=@MTypeId and IDCASE=@ForeignId
                        group by DATE_REPORT ,IDCASE";
                                    exp.Event = worker.Connection.Query<Event>(sql, new { StartDate, EndDate, act.MedOrgCode, act.Id, SIst, act.MTypeId, exp.ForeignId }).Single();
                                }
                            }
                            // A second transaction is opened for get_info_sluch and assigned to
                            // the command. The loop below opens a new one whenever the command has
                            // none.
                            transaction5 = (FbTransaction)worker2.Connection.BeginTransaction();
                            connection4 = (FbConnection)worker2.Connection;
                            FbCommand oFBCommand46 = new FbCommand("get_info_sluch", connection4, transaction5);
                            oFBCommand46.CommandType = CommandType.StoredProcedure;
                            oFBCommand46.Parameters.Add("@idcase", FbDbType.Integer);
                            oFBCommand46.Parameters.Add("@sumv", FbDbType.Decimal);
                            oFBCommand46.Parameters.Add("@polis", FbDbType.VarChar);
                            oFBCommand46.Parameters.Add("@nHistory", FbDbType.VarChar);
                            oFBCommand46.Parameters.Add("@date_1", FbDbType.Date);
                            oFBCommand46.Parameters.Add("@date_2", FbDbType.Date);
                            oFBCommand46.Parameters.Add("@dr", FbDbType.Date);
                            oFBCommand46.Parameters.Add("@ds", FbDbType.VarChar);
                            oFBCommand46.Parameters.Add("@usl_ok", FbDbType.VarChar);

                            // One procedure call per expertise, keyed by the event id set above.
                            // The sanction lookup is also repeated per expertise inside this loop.
                            for (int i = 0; i < act.Expertises.Count; i++)
                            {
                                if (oFBCommand46.Transaction == null)
                                {
                                    oFBCommand46.Transaction = (FbTransaction)worker2.Connection.BeginTransaction();
                                }

                                oFBCommand46.Parameters["@idcase"].Value = act.Expertises.ElementAt(i).Event.Id;
                                // Directions and sizes are set on every pass. They stay the same
                                // each time, so repeating them only reapplies the settings.
                                oFBCommand46.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                oFBCommand46.Parameters["@polis"].Direction = ParameterDirection.Output;
                                oFBCommand46.Parameters["@polis"].Size = 30;
                                oFBCommand46.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                oFBCommand46.Parameters["@nHistory"].Size = 50;
                                oFBCommand46.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                oFBCommand46.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                oFBCommand46.Parameters["@dr"].Direction = ParameterDirection.Output;
                                oFBCommand46.Parameters["@ds"].Direction = ParameterDirection.Output;
                                oFBCommand46.Parameters["@ds"].Size = 30;
                                oFBCommand46.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                oFBCommand46.Parameters["@usl_ok"].Size = 50;

                                reader2 = oFBCommand46.ExecuteReader();
                                // Columns are read by position: 0 sum, 1 policy, 2 history number,
                                // 3 start, 4 end, 5 diagnosis, 6 care type. These variables live
                                // outside the loop, so they are cleared first and stay empty if no
                                // row comes back.
                                fp_tp = 0; PolicyNumber = ""; DocNumber = ""; StartDateReport = new DateTime(); EndDateReport = new DateTime(); Diag = ""; Usl_ok = "";
                                while (reader2.Read())
                                {
                                    fp_tp = (reader2[0] is DBNull) ? 0 : Convert.ToDecimal(reader2[0]);
                                    PolicyNumber = Convert.ToString(reader2[1]);
                                    DocNumber = Convert.ToString(reader2[2]);
                                    // On the fallback path, the row's own dates are ignored and
                                    // the act's period is used instead. Building a new DateTime
                                    // from the year, month and day drops any time of day.
                                    if (MedOrgCode == 0)
                                    {
                                        StartDateReport = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day);
                                        EndDateReport = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day);
                                    }
                                    else
                                    {
                                        // Convert.ToDateTime(null) yields DateTime.MinValue, so a
                                        // NULL date becomes that value rather than throwing.
                                        StartDateReport = (reader2[3] == DBNull.Value) ? Convert.ToDateTime(null) : Convert.ToDateTime(reader2[3]);
                                        EndDateReport = (reader2[4] == DBNull.Value) ? Convert.ToDateTime(null) : Convert.ToDateTime(reader2[4]);
                                    }
                                    Diag = Convert.ToString(reader2[5]);
                                    Usl_ok = Convert.ToString(reader2[6]);
                                }
                                reader2.Close();
                                // Commits whichever transaction the command holds, whether it is
                                // the one from before the loop or one opened inside it.
                                oFBCommand46.Transaction.Commit();


                                // An MTypeId of 4 looks up sanctions of type 2. Every other care
                                // type uses type 1.
                                int sankType = 1;
                                if (act.MTypeId == 4) { sankType = 2; }
                                int[] sanc = new int[act.Expertises.Count];
                                var commandSank = worker.CreateCommand();
                                // For one case, the inner query finds the largest S_SUM among sank
                                // rows whose sanction is of the given type and valid on
                                // DateEndExp. The outer query keeps the sanction ids on rows with
                                // that sum, ordered by smallest S_CODE. ExecuteScalar returns the
                                // first id.
                                commandSank.CommandText = @"
                        SELECT Sanctions.Id
                            from(
                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                    where DATE_REPORT >=@StartDate and DATE_REPORT<=@EndDate and MCOD=@MedOrgCode and type=@SankType and (@DateEndExp>=DSsank and (@DateEndExp<=DEsank or DEsank is null)) and ID_AKT=@Id and S_IST=@SIst and USL_OK=@MTypeId and IDCASE=@EventId
                                    group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                            where S_SUM=ms and type=@SankType and (@DateEndExp>=DSsank and (@DateEndExp<=DEsank or DEsank is null))
                            group by qqq.IDCASE,Sanctions.Code,Sanctions.Id
                            order by min(S_CODE)";
                                AddParameter(commandSank, "@StartDate", StartDate);
                                AddParameter(commandSank, "@EndDate", EndDate);
                                AddParameter(commandSank, "@MedOrgCode", act.MedOrgCode);
                                AddParameter(commandSank, "@SankType", sankType);
                                AddParameter(commandSank, "@DateEndExp", act.DateEndExp);
                                AddParameter(commandSank, "@Id", act.Id);
                                AddParameter(commandSank, "@SIst", SIst);
                                AddParameter(commandSank, "@MTypeId", act.MTypeId);
                                AddParameter(commandSank, "@EventId", act.Expertises.ElementAt(i).Event.Id);
                                // When no sanction matches, ExecuteScalar returns null and
                                // Convert.ToInt32 turns it into 0. Each pass fills only its own
                                // slot, because the array is created anew on every pass.
                                sanc[i] = Convert.ToInt32(commandSank.ExecuteScalar());

                                // The values from get_info_sluch replace what the queries put in
                                // the event. If the procedure returned no row, these are the
                                // cleared defaults: empty strings, 0 and default dates.
                                act.Expertises.ElementAt(i).Event.DocNumber = DocNumber;
                                act.Expertises.ElementAt(i).Event.EndDate = EndDateReport;
                                act.Expertises.ElementAt(i).Event.StartDate = StartDateReport;
                                // RepStartDate receives the same start date as StartDate.
                                act.Expertises.ElementAt(i).Event.RepStartDate = StartDateReport;
                                act.Expertises.ElementAt(i).Event.fp_tp = fp_tp;
                                act.Expertises.ElementAt(i).Event.Id = act.Expertises.ElementAt(i).Event.Id;
                                act.Expertises.ElementAt(i).Event.PolicyNumber = PolicyNumber;
                                act.Expertises.ElementAt(i).Event.Diag = Diag;
                                act.Expertises.ElementAt(i).Event.Usl_ok = Usl_ok;
                                // On the fallback path, every expertise gets sanction id 1,
                                // whatever the lookup returned.
                                if (MedOrgCode == 0)
                                {
                                    act.Expertises.ElementAt(i).SanctionId = 1;
                                }
                                else
                                {
                                    act.Expertises.ElementAt(i).SanctionId = sanc[i];
                                }

                            }
                            // In the fallback path the first expertise is blanked, if the act has
                            // any.
                            if (MedOrgCode == 0 && act.Expertises.Count > 0)
                            {
                                act.Expertises.ElementAt(0).Event.DocNumber = "";
                                act.Expertises.ElementAt(0).Event.PolicyNumber = "";
                                act.Expertises.ElementAt(0).Event.fp_tp = 0;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a named parameter through the provider's own factory, so it works for both workers'
        /// commands.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // A null value is sent as DBNull.Value, so the database receives NULL.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }
}
