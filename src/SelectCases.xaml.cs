using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using DbFramework;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для SelectCases.xaml
    /// </summary>
    public partial class SelectCases : Window
    {
        public Act Act;

        /// <summary>
        /// The cases get the ID_AKT=0 mark (the one reNULL clears), so Act.LoadEvents reads them
        /// as cases of the unsaved act Id 0. LoadEvents leaves ReportYear unset, and Save needs it,
        /// so it comes from yearRep.
        /// </summary>
        public SelectCases(Act act, int[] idcase, int[] yearRep, int y1, int y2, int idnapr)
        {
            InitializeComponent();
            Act = act;
            act.DateStarts = DateTime.Now.Date;
            act.DateEndExp = act.DateStartExp;
            act.Expertises = idcase.Select(id => new Expertise { ForeignId = id, UseFine = false, Act = act }).ToList();
            Mark("ID_AKT=0", "ID_AKT is null", idcase);
            Act.LoadEvents(new Act[] { act });
            for (int i = 0; i < idcase.Length; i++)
            {
                act.Expertises.ElementAt(i).Event.ReportYear = yearRep[i];
            }
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Sets the mark on the act's sank rows of the given cases, with the same period, S_IST and
        /// S_TIP rules as SelForNewAct and reNULL.
        /// </summary>
        private void Mark(string set, string markNow, IEnumerable<int> cases)
        {
            int sIst = Convert.ToInt32(App.Current.config["company"]) == 45 ? 2 : 1;
            int sTip = 0;
            if (Act.ExpTypeId >= 0 && Act.ExpTypeId <= 2) sTip = 2;
            if (Act.ExpTypeId >= 3 && Act.ExpTypeId <= 5) sTip = 3;
            if (Act.ExpTypeId == 6 || Act.ExpTypeId == 7) sTip = 1;
            using (var dbw = new DbWorker(sank.Current))
            {
                foreach (int id in cases)
                {
                    DbCommand cmd = dbw.CreateCommand();
                    cmd.CommandText = "update sank set " + set + " where " + markNow + " and DATE_REPORT>=@dateS and DATE_REPORT<=@dateE and MCOD=@mcod" +
                        " and S_IST=@s_ist and USL_OK=@usl_ok and S_TIP=@s_tip and IDCASE=@idcase";
                    AddParameter(cmd, "@dateS", new DateTime(Act.Year, Act.Month, 1));
                    AddParameter(cmd, "@dateE", new DateTime(Act.YearEnd, Act.MonthEnd, Utils.getLastDayOfMonth(Act.YearEnd, Act.MonthEnd)));
                    AddParameter(cmd, "@mcod", Act.MedOrgCode);
                    AddParameter(cmd, "@s_ist", sIst);
                    AddParameter(cmd, "@usl_ok", Act.MTypeId);
                    AddParameter(cmd, "@s_tip", sTip);
                    AddParameter(cmd, "@idcase", id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dataGrid1.SelectAll();
        }

        /// <summary>
        /// Keeps the selected cases in grid order and releases the others.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            List<Expertise> chosen = Act.Expertises.Where(ex => dataGrid1.SelectedItems.Contains(ex)).ToList();
            if (chosen.Count == 0)
            {
                MessageBox.Show("Выберите случаи для акта");
                return;
            }
            Mark("ID_AKT=NULL", "ID_AKT=0", Act.Expertises.Except(chosen).Select(ex => ex.ForeignId));
            Act.Expertises = chosen;
            Act.ActReportsDate = Act.DateStarts;
            foreach (Expertise ex in chosen)
            {
                ex.OsnDiag = "";
                ex.DopDiag = " ";
                ex.Doctor = "";
            }
            // As NewAct's zero act: a MEK act of the fund gets the next MEKnumbers value, which Save registers.
            if (Act.ExpTypeId == 6 && Act.OwnerId == 45)
            {
                using (var dbw = new DbWorker(sank.Current))
                {
                    DbCommand cmd = dbw.CreateCommand();
                    cmd.CommandText = "select top 1 mekNumber from MEKnumbers order by mekNumber desc";
                    Act.ActNumber = (Convert.ToInt32(cmd.ExecuteScalar()) + 1).ToString();
                }
            }
            DialogResult = true;
        }
    }
}
