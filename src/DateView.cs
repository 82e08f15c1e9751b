/*
 * Loads the acts for one month and year, with their expertises, from the database and groups them
 * under medical organizations as LPUView rows. Setting any of the four period properties
 * highlights controls on the main window and raises a change notice for Data, but does not reload.
 * Only Load refreshes _acts and _data, and the five-argument constructor skips that first load.
 */
using Dapper;
using DbFramework;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActsExpertise
{
    class DateView : INotifyPropertyChanged
    {
        private List<LPUView> _data;
        public IEnumerable<LPUView> Data => _data;

        private List<Act> _acts;
        public IEnumerable<Act> Acts => _acts;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Turns the main window's button and label light yellow and shows the label. Every period
        /// setter calls this, including the setters run by the constructors.
        /// </summary>
        public void Attention_Color()
        {
            Button ledit = mw.getButton();
            Label ledit2 = mw.getLabel();
            ledit.Background = Brushes.LightYellow;
            ledit2.Background = Brushes.LightYellow;
            ledit2.Visibility = Visibility.Visible;
        }

        private int _month;
        public int Month
        {
            get { return _month; }
            set
            {
                _month = value;
                Attention_Color();
                OnPropertyChanged("Data");
            }
        }
        private int _year;
        public int Year
        {
            get { return _year; }
            set
            {
                _year = value;
                Attention_Color();
                OnPropertyChanged("Data");
            }
        }
        private int _monthEnd;
        public int MonthEnd
        {
            get { return _monthEnd; }
            set
            {
                _monthEnd = value;
                Attention_Color();
                OnPropertyChanged("Data");
            }
        }
        private int _yearEnd;
        public int YearEnd
        {
            get { return _yearEnd; }
            set
            {
                _yearEnd = value;
                Attention_Color();
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Field initializers run before a constructor body, so mw is already set when the
        /// constructor's setters call Attention_Color.
        /// </summary>
        MainWindow mw = (MainWindow)Application.Current.MainWindow;

        public DateView(int month, int year, int monthEnd, int yearEnd)
        {
            Month = month;
            Year = year;
            MonthEnd = monthEnd;
            YearEnd = yearEnd;

            Load();
        }
        public DateView(int month, int year, int monthEnd, int yearEnd, bool key)
        {
            Month = month;
            Year = year;
            MonthEnd = monthEnd;
            YearEnd = yearEnd;
        }

        public void Load()
        {
            // Only Month and Year filter the rows, and MonthEnd and YearEnd play no part here. The
            // inner join to Sanctions drops any expertise whose SanctionId has no matching
            // sanction.
            string query = string.Format("select a.*,e.* from Acts a join Expertises e on a.Id=e.ActId join Sanctions s on s.Id=e.SanctionId where a.Month={0} and a.Year={1} order by a.id", Month, Year);

            using (var ctx = new DbWorker(ActsDb.Current))
            {
                // The query returns one row per expertise, so this dictionary folds repeated act
                // rows into one Act keyed by Id. For example, act 5 with three expertises comes
                // back as three rows but ends up as one Act holding three Expertises.
                var lookup = new Dictionary<int, Act>();

                ctx.Connection.Query<Act, Expertise, Act>(query, (a, e) =>
                {
                    Act ap;
                    if (!lookup.TryGetValue(a.Id, out ap))
                        lookup.Add(a.Id, ap = a);

                    if (ap.Expertises == null)
                        ap.Expertises = new System.Collections.Generic.List<Expertise>();

                    ap.Expertises.Add(e);
                    e.Act = ap;
                    return ap;
                });

                _acts = lookup.Values.ToList();
                // GroupJoin keeps every medical organization, and one with no acts gets an empty
                // collection.
                _data = ActsDb.Current.MedOrgs.GroupJoin(_acts, r => r.Key, r => r.MedOrgCode, (mc, col) => new LPUView(this, mc.Value, col)).ToList();
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
