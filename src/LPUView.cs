/*
 * Holds one medical organisation's view for a reporting period: the period, the `MO` record and
 * its acts. Sanction records not yet attached to an act (`ID_AKT` null) are read from the `sank`
 * database. The constructor uses them to set the organisation's `aktmek` flag, and
 * `GetMarkedCases` aggregates them into `RegView` rows. `GetActsForReexp` loads acts with their
 * expertises from the `ActsDb` database. Both sank queries pick the source value `S_IST` from the
 * configured company code: 2 for company 45 and 1 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DbFramework;
using System.Data;
using Dapper;

namespace ActsExpertise
{
    class LPUView
    {
        public DateView DateV { get; private set; }
        public MO MO { get; private set; }
        List<RegView> _avlexp = new List<RegView>();
        public IEnumerable<RegView> AvailableExpertises
        { get { return _avlexp; } }//available expertises

        /// <summary>
        /// The acts are copied into a new observable collection, so adding to or removing from it
        /// leaves the caller's sequence unchanged.
        /// </summary>
        ObservableCollection<Act> _acts;
        public ObservableCollection<Act> Acts { get { return _acts; } }
        /// <summary>
        /// The constructor writes the computed flag into the passed `MO` instance itself. Any other
        /// holder of that object sees the new `aktmek` value.
        /// </summary>
        public LPUView(DateView datev, MO mo, IEnumerable<Act> acts)
        {
            DateV = datev;
            MO = mo;
            _acts = new ObservableCollection<Act>(acts);
            MO.aktmek = aktmek(DateV, MO.Code);
        }
        /// <summary>
        /// Returns false when `sank` has at least one record for this organisation that has no act.
        /// That record must also match the source value, the month and year of `dv`, and `S_TIP`=1.
        /// Otherwise the left join yields null and `isnull` turns it into 1, giving true. If `Code`
        /// is absent from `MO`, the query returns no row. `ExecuteScalar` then gives null, which
        /// `Convert.ToBoolean` turns into false.
        /// </summary>
        public bool aktmek(DateView dv,int mo)
        {
            int company = Convert.ToInt32(App.Current.config["company"]);
            // Company 45 reads source 2; every other company reads source 1.
            int ks;
            if (company == 45)
            {
                ks = 2;
               
            }
            else {
                 ks = 1;
            };
            using (DbWorker dw = new DbWorker(sank.Current))
            {
                var dbc = dw.CreateCommand();
                dbc.CommandText = string.Format(
                    @"select isnull(aktmek,1)as am
                                                from MO left join(
                                                select MCOD,0 as aktmek
                                                from sank
                                                where ID_AKT is null and S_IST={0} and month(DATE_REPORT)={1} and year(DATE_REPORT)={2} and S_TIP=1
                                                group by MCOD)as qqq on MO.Code=qqq.MCOD
                                                where Code={3}", ks, dv.Month, dv.Year, mo);
                var am = Convert.ToBoolean(dbc.ExecuteScalar());
                return am;
            }
        }
        /// <summary>
        /// Counts distinct unattached cases over the whole period, from the start month to the end
        /// month. It groups them by `USL_OK` and `PARAM_GROUP` and keeps only sanction type `S_TIP`
        /// = `t`. Each non-zero group becomes two `RegView` rows with the same count. A `t` other
        /// than 1, 2 or 3 returns an empty list.
        /// </summary>
        public IEnumerable<RegView> GetMarkedCases(int t)
        {
                    List<RegView> listrv = new List<RegView>();
                    var form = (MainWindow)App.Current.MainWindow;
                    int id = Convert.ToInt32(App.Current.config["company"]);
                    // Same company-to-source rule as in `aktmek`.
                    int ks;
                    if (id == 45)
                    {
                        ks = 2;
                    }
                    else
                    {
                        ks = 1;
                    };
                    //форматируем даты начала и окончания периода
                    string s = "1";
                    // The start is the first day of `DateV.Month`/`Year`. The end is the day
                    // number from `Utils.getLastDayOfMonth` in `MonthEnd`/`YearEnd`. For example,
                    // Year 2019, Month 6, YearEnd 2019, MonthEnd 8 gives a range from 2019-06-01
                    // to the last day of August 2019.
                    DateTime date = Convert.ToDateTime(DateV.Year + "-" + DateV.Month + "-" + s);
                    s = Convert.ToString(Utils.getLastDayOfMonth(DateV.YearEnd, DateV.MonthEnd));
                    DateTime dateEnd = Convert.ToDateTime(DateV.YearEnd + "-" + DateV.MonthEnd + "-" + s);
                    // The four queries split `USL_OK` into disjoint sets: exactly 3 here, 30 or
                    // 300–309 in `cmd3`, exactly 4 in `cmd4`, and every other value in `cmd2`. The
                    // inner grouping by `IDCASE` collapses several sank rows of one case into one.
                    // The outer `COUNT` therefore counts cases, not rows, per `USL_OK`, `S_TIP`
                    // and `PARAM_GROUP`. A null `PARAM_GROUP` becomes 0.
                    string cmd1 = string.Format(@"select USL_OK,S_TIP,COUNT(*)c,isnull(PARAM_GROUP,0)
                                            from(
                                                SELECT USL_OK,S_TIP,PARAM_GROUP
                                                FROM sank 
                                            where DATE_REPORT>='{0}'  and DATE_REPORT<='{1}' and MCOD={2} and USL_OK=3 and ID_AKT is null and S_IST={3}
                                            group by USL_OK,S_TIP,IDCASE,PARAM_GROUP)as disp
                                            group by USL_OK,S_TIP,PARAM_GROUP", date, dateEnd, MO.Code, ks);
                    // `USL_OK/10=30` uses integer division, so it matches 300 to 309; 30 itself
                    // needs the separate equality test.
                    string cmd3 = string.Format(@"select USL_OK,S_TIP,COUNT(*)c,isnull(PARAM_GROUP,0)
                                            from(
                                                SELECT USL_OK,S_TIP,PARAM_GROUP
                                                FROM sank 
                                            where DATE_REPORT>='{0}'  and DATE_REPORT<='{1}' and MCOD={2} and (USL_OK=30 or USL_OK/10=30) and ID_AKT is null and S_IST={3}
                                            group by USL_OK,S_TIP,IDCASE,PARAM_GROUP)as disp
                                            group by USL_OK,S_TIP,PARAM_GROUP", date, dateEnd, MO.Code, ks);
                    // Excludes every value the other three queries take, so no case is counted
                    // twice.
                    string cmd2 = string.Format(@"select USL_OK,S_TIP,COUNT(*)c,isnull(PARAM_GROUP,0)
                                            from(
                                                SELECT USL_OK,S_TIP,PARAM_GROUP
                                                FROM sank  
                                            where DATE_REPORT>='{0}'  and DATE_REPORT<='{1}' and MCOD={2} and USL_OK!=3 and USL_OK!=30 and USL_OK/10!=30 and USL_OK!=4 and ID_AKT is null and S_IST={3}
                                            group by USL_OK,S_TIP,IDCASE,PARAM_GROUP)as disp
                                            group by USL_OK,S_TIP,PARAM_GROUP", date, dateEnd, MO.Code, ks);
                    string cmd4 = string.Format(@"select USL_OK,S_TIP,COUNT(*)c,isnull(PARAM_GROUP,0)
                                            from(
                                                SELECT USL_OK,S_TIP,PARAM_GROUP
                                                FROM sank 
                                                where DATE_REPORT>='{0}'  and DATE_REPORT<='{1}' and MCOD={2} and USL_OK=4 and ID_AKT is null and S_IST={3}
                                                group by USL_OK,S_TIP,IDCASE,PARAM_GROUP)as disp
                                            group by USL_OK,S_TIP,PARAM_GROUP", date, dateEnd, MO.Code,ks);
                    using (DbWorker dw = new DbWorker(sank.Current))
                    {
                        // The four result sets are joined into one sequence. Because their
                        // `USL_OK` sets do not overlap, each `USL_OK` group below comes from a
                        // single query.
                        var drlist = dw.Select(cmd1).Concat(dw.Select(cmd2)).Concat(dw.Select(cmd3)).Concat(dw.Select(cmd4));
                        // Columns by position: 0 `USL_OK`, 1 `S_TIP`, 2 the case count, 3
                        // `PARAM_GROUP`. `S_TIP` is read through `Convert.ToInt32` rather than
                        // `GetInt32`.
                        var qqq1 = drlist.Select(r => new { count=r.GetInt32(2), sTip=Convert.ToInt32(r[1]), uslok=r.GetInt32(0),paramgroup=r.GetInt32(3) });

                        var qqq2=qqq1.GroupBy(r => r.uslok);
                        foreach (var _ in qqq2)
                        {
                            var qqq3 = _.GroupBy(r => r.paramgroup);

                            foreach (var __ in qqq3)
                            {
                            
                                    // The `expid` pair depends on `t`: 2 gives 0 and 1, 3 gives 3
                                    // and 4, 1 gives 6 and 7. For example, if `USL_OK` 1 with
                                    // group 0 has 5 cases of `S_TIP` 1 and 2 of `S_TIP` 2, then
                                    // `t`=2 yields two rows with `Count` 2 and `expid` 0 and 1.
                                    if (t == 2)
                                    {
                                        int count = __.Sum(r => r.sTip == 2 ? r.count : 0);
                                        if (count != 0)
                                        {
                                            listrv.Add(new RegView
                                            {
                                                Count = count,
                                                expid = 0,
                                                mid = _.Key,
                                                paramgroup = __.Key
                                            });
                                            listrv.Add(new RegView
                                            {
                                                Count = count,
                                                expid = 1,
                                                mid = _.Key,
                                                paramgroup = __.Key
                                            });
                                        }
                                    }
                                    if (t == 3)
                                    {
                                        int count = __.Sum(r => r.sTip == 3 ? r.count : 0);
                                        if (count != 0)
                                        {
                                            listrv.Add(new RegView
                                            {
                                                Count = count,
                                                expid = 3,
                                                mid = _.Key,
                                                paramgroup = __.Key
                                            });
                                            listrv.Add(new RegView
                                            {
                                                Count = count,
                                                expid = 4,
                                                mid = _.Key,
                                                paramgroup = __.Key
                                            });
                                        }
                                    }
                                    if (t == 1)
                                    {
                                        int count = __.Sum(r => r.sTip == 1 ? r.count : 0);
                                        if (count != 0)
                                        {
                                            listrv.Add(new RegView
                                            {
                                                Count = count,
                                                expid = 6,
                                                mid = _.Key,
                                                paramgroup = __.Key
                                            });
                                            listrv.Add(new RegView
                                            {
                                                Count = count,
                                                expid = 7,
                                                mid = _.Key,
                                                paramgroup = __.Key
                                            });
                                        }
                                    }
                            }
                        }
                    }
                    return listrv;
        }
        public IEnumerable<Act> GetActsForReexp()
        {
            // Picks acts of `DateV.Month` whose `OwnerId` is not 45, and skips any act when some
            // act of that month has `ExpTypeId` two higher than its own. The inner join drops acts
            // that have no expertise.
            string sql = string.Format(@"  select a.*,e.* from Acts a join Expertises e on a.Id=e.ActId where a.Month={0} and a.OwnerId<>45 and not exists (select 1 from Acts where Acts.Month={0} and Acts.ExpTypeId=a.ExpTypeId+2)", DateV.Month); 
            using (var db = new DbWorker(ActsDb.Current))
            {
                Dictionary<int, Act> lookup = new Dictionary<int, Act>();
                // Dapper splits each row into an `Act` and an `Expertise` at the default split
                // column "Id". The lookup keeps the first `Act` instance per Id, so repeated rows
                // add their expertises to one act, and each expertise points back to it.
                db.Connection.Query<Act,Expertise,Act>(
                    sql, 
                    (a, e)=> {
                        Act acc;
                        if (!lookup.TryGetValue(a.Id, out acc))
                        {
                            lookup.Add(a.Id, acc = a);
                        }
                        if (acc.Expertises == null)
                        {
                            acc.Expertises = new List<Expertise>();
                        }
                        acc.Expertises.Add(e);
                        e.Act = acc;
                        return acc;
                    }
                    );
                // The mapped sequence returned by `Query` is discarded; the distinct acts come
                // from the lookup instead.
                return lookup.Values;
            }
        }

    }
}
