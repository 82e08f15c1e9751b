/*
 * Code-behind for the main window of an expertise-acts application. The constructor brings the
 * database schema up to the program's update level from an XML script, builds the title and sets
 * the period to the previous month. It also shows or hides buttons according to the configured
 * company code. NewActClick runs a chain of dialogs (NewAct, then ActEditing directly or through
 * SelectCases), and whenever an act is not kept it calls reNULL to reset ID_AKT from 0 to NULL on
 * matching sank rows. GenXMLClick and LoadActRegistry are an export/import pair: acts are written
 * to XML with identifying case fields, and on import those fields are resolved back to case ids in
 * one of three source databases before rows are inserted into Acts and Expertises. The DateView
 * set as DataContext is state shared with the handlers that cast it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using Dapper;
using DbFramework;
using Microsoft.Win32;

namespace ActsExpertise
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow:Window
    {
        public MainWindow()
        {
            InitializeComponent();
            UpdateDb("dbupdate.xml");
            SmallUpdateDb();
            // The company code from config is used both as the SMOs key here and in later checks
            // against 45. The displayed version number 19 matches the update level that UpdateDb
            // compares against.
            App.Current.MainWindow.Title = "Акты экспертиз - " + ActsDb.Current.SMOs[Convert.ToInt32(App.Current.config["company"])] + "          Версия программы - " + 19 + ".1";
            ResourceDictionary resources = App.Current.Resources;
            try
            {
                // The default period is the previous month. In January, m would be 0, so it wraps
                // to 12 and y moves back one year.
                int m = DateTime.Now.Month - 1;
                int y = DateTime.Now.Year;
                if (m == 0)
                {
                    m = 12;
                    y--;
                }             
                FindLabel.Background = Brushes.LightYellow;
                // Start and end of the DateView are both set to the previous month. Several
                // handlers later cast DataContext back to DateView, so it must stay of that type.
                DataContext = new DateView(m, y, m, y, true);
                // comboBox3 is zero-based while months are 1-based, so month m sits at index m-1.
                // ChangeDbClick reverses this with SelectedIndex + 1.
                comboBox3.SelectedIndex = m-1;
                // Builds the year list from 2014 up to the current year inclusive. For a current
                // year N it holds N-2013 entries, so for N = 2016 it holds 2014, 2015 and 2016.
                List<int> years = Enumerable.Range(2014, DateTime.Now.Year - 2013).ToList();
                resources.Add("Years", years);
                // Selects the last entry, the current calendar year, even when y was moved back a
                // year for January.
                cmbYear.SelectedIndex = DateTime.Now.Year - 2014;

                // Called with the year of the previous month, not the year selected in cmbYear.
                SelectedYearBase(y);

                // The company code decides which button group is visible. Company 45 loses the
                // three notification buttons, and every other company loses mtr, finsankMO and mo.
                if (Convert.ToInt32(App.Current.config["company"]) == 45)
                { 
                    UvedMEK_Button.Visibility = System.Windows.Visibility.Collapsed;
                    UvedMEEEKMP_Button.Visibility = System.Windows.Visibility.Collapsed;
                    PredMEEEKMP_Button.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    mtr.Visibility = System.Windows.Visibility.Collapsed;
                    finsankMO.Visibility = System.Windows.Visibility.Collapsed;
                    mo.Visibility = System.Windows.Visibility.Collapsed;
                }      
            }
            catch (Exception e)
            {
                // Walks down to the innermost exception so the message shown is the root cause
                // rather than a wrapper.
                for (; e.InnerException != null; e = e.InnerException);
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Exposes FindButton to code outside the window.
        /// </summary>
        public Button getButton() 
        { return FindButton; }

        /// <summary>
        /// Exposes FindLabel to code outside the window.
        /// </summary>
        public Label getLabel()
        { return FindLabel; }

        /// <summary>
        /// Applies schema updates from an XML script until the database reaches level 19. If the
        /// database is already at 19, nothing runs and nothing is shown.
        /// </summary>
        public void UpdateDb(string filename)
        { 
            using (var worker = new DbWorker(sank.Current))
            {
                // The current level is the highest version recorded in updatelog.
                int dbver = worker.Connection.Query<int>("select max(version) from updatelog").Single();
                // A newer database only produces a warning. No update runs because the next check
                // also fails.
                if (19 < dbver)
                {
                    MessageBox.Show("Версия базы выше версии программы, обновления не будут установлены");
                }
                if (dbver < 19)
                {
                    var command = worker.CreateCommand();

                    XDocument loaddoc;
                    // Loads the script with DTD processing prohibited and no resolver, so no
                    // external entities are fetched while it is parsed.
                    using (var reader = XmlReader.Create(filename, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                        loaddoc = XDocument.Load(reader);
                    // Keeps only update elements whose version attribute is above the current
                    // level. They are applied in document order, so the script must list them in
                    // ascending order.
                    var updates = loaddoc  
                                  .Element("root")
                                  .Elements("update")
                                  .Where(el => dbver < Convert.ToInt32(el.Attribute("version").Value));

                    foreach (var update in updates)
                    {
                        // Every child element's text is executed as a separate SQL command, in
                        // document order.
                        foreach (var com in update.Elements())
                        {
                            command.CommandText = com.Value;
                            command.ExecuteNonQuery();
                        }
                        // The version is logged only after all of that update's commands succeed.
                        // If a command throws, earlier updates stay logged and this one is retried
                        // on the next start.
                        command.CommandText = "insert updatelog values (" + update.Attribute("version").Value + "," + update.Attribute("version").Value + ",CURRENT_TIMESTAMP)";
                        command.ExecuteNonQuery();
                    }
                                      
                }
            }
        }

        public void SmallUpdateDb() 
        { 
            using (var worker = new DbWorker(sank.Current))
            {
                var command = worker.CreateCommand();
            }
        }

        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void DictClick(object sender, RoutedEventArgs e)
        {
            ViewWindow window = new ViewWindow();
            window.ShowDialog();
        }
       
        private void ReportsClick(object sender, RoutedEventArgs e)
        {
            Reports window = new Reports();
            window.ShowDialog();
        }

        /// <summary>
        /// Creates a new act for the medical organisation selected in listBox1, going through
        /// NewAct and then either ActEditing directly or SelectCases followed by ActEditing.
        /// </summary>
        private void NewActClick(object sender, RoutedEventArgs e)
        {
            // The period may span at most two calendar years. Years one apart pass, while years
            // two apart are rejected with a message.
            if (Convert.ToInt32(cmbYearEnd.Text) - Convert.ToInt32(cmbYear.Text) <= 1)
            {
                try
                {
                    NewAct window = new NewAct();
                    // If no organisation is selected this is null, and the call on the next line
                    // throws. The catch block below then asks the user to choose one.
                    LPUView selectedmo = (LPUView)(listBox1).SelectedItem;
                    
                    // The three grids receive the marked cases from GetMarkedCases with arguments
                    // 1, 2 and 3.
                    window.dataGrid1.ItemsSource = selectedmo.GetMarkedCases(1);
                    window.dataGrid3.ItemsSource = selectedmo.GetMarkedCases(2);
                    window.dataGrid4.ItemsSource = selectedmo.GetMarkedCases(3);
                    // The company code is compared as a string here but as an integer elsewhere.
                    // Only company 45 gets the re-expertise grid, filled from GetActsForReexp.
                    if (App.Current.config["company"] != "45")
                    {
                        window.label2.Visibility = System.Windows.Visibility.Collapsed;
                        window.dataGrid2.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        window.dataGrid2.ItemsSource = selectedmo.GetActsForReexp();
                    }

                    using (var worker = new DbWorker(sank.Current))
                    {
                        var command = worker.CreateCommand();
                        // Before the dialog opens, all sank rows of this organisation still
                        // holding ID_AKT 0 are reset to NULL. reNULL applies the same reset with
                        // narrower filters.
                        command.CommandText = string.Format("Update sank set ID_AKT=NULL where MCOD={0} and ID_AKT=0", selectedmo.MO.Code);
                        command.ExecuteNonQuery();
                    }

                    if (window.ShowDialog() == true)
                    {
                        if (window.Act.Expertises != null)
                        {
                            // A single expertise with SanctionId 1 skips case selection and goes
                            // straight to ActEditing, which is shown for editing.
                            if (window.Act.Expertises.Count == 1 && window.Act.Expertises.ElementAt(0).SanctionId == 1)
                            {
                                ActEditing editwindow = new ActEditing(window.Act.ExpTypeId);
                                editwindow.grid1.DataContext = window.Act;
                                editwindow.ShowDialog();
                                // Only an act that ActEditing reports as added is appended to the
                                // organisation's Acts collection.
                                if (editwindow.Added)
                                {
                                    selectedmo.Acts.Add((Act)editwindow.grid1.DataContext);                                 
                                }
                                else
                                {
                                    Act tempauditexpertm = (Act)editwindow.grid1.DataContext;
                                    // An act with IdReport -1 and Id 0 was never saved. Its
                                    // temporary sank row and the matching nPresentRep row are
                                    // removed.
                                    if (tempauditexpertm.IdReport == -1 && tempauditexpertm.Id == 0) 
                                    {
                                        using (var worker = new DbWorker(sank.Current))
                                        {
                                            var command = worker.CreateCommand();
                                            command.CommandText = string.Format("select idcase from sank where usl_ok = {0} and idcase={1} and id_report=-1 and mcod={2}", 
                                                tempauditexpertm.MTypeId, tempauditexpertm.Expertises.ElementAt(0).ForeignId, tempauditexpertm.MedOrgCode);
                                            // idcase is read before the delete because the sank
                                            // row it comes from is gone afterwards. It is then
                                            // used as the nPresentRep ID.
                                            int idcase = Convert.ToInt32(command.ExecuteScalar());
                                            command.CommandText = string.Format("delete sank where usl_ok = {0} and idcase={1} and id_report=-1 and mcod={2}", 
                                                tempauditexpertm.MTypeId, tempauditexpertm.Expertises.ElementAt(0).ForeignId, tempauditexpertm.MedOrgCode);
                                            command.ExecuteNonQuery();
                                            command.CommandText = string.Format("delete nPresentRep where ID={0}", idcase);
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {                            
                            // A direction id is taken from the selected RegView only for expertise
                            // types 6 or 7 combined with medical types 3 or 4. For example, type 7
                            // with MTypeId 4 uses paramgroup, while type 7 with MTypeId 1 gives 0.
                            // In the first case a row must be selected in dataGrid1, or the cast
                            // of null throws.
                            int idnapr = (window.Act.ExpTypeId == 6 || window.Act.ExpTypeId == 7) && (window.Act.MTypeId == 3 || window.Act.MTypeId == 4) ?
                                        ((RegView)window.dataGrid1.SelectedItem).paramgroup : 0;
                            SelectCases selectWindow = new SelectCases(window.Act,
                                                            window.idcase, window.yearRep, window.y1, window.y2, idnapr);
                            selectWindow.grid1.DataContext = window.Act;
                            if (selectWindow.ShowDialog() == true)
                            {
                                ActEditing editwindow = new ActEditing(selectWindow.Act.ExpTypeId); 
                                editwindow.grid1.DataContext = selectWindow.Act;
                                // Here ActEditing is not shown. Save is called directly with 0 and
                                // the direction id, and Added then says whether the act was
                                // stored.
                                editwindow.Save(0, idnapr);
                                if (editwindow.Added)
                                {
                                    selectedmo.Acts.Add((Act)editwindow.grid1.DataContext);
                                }
                                else
                                {
                                    // An act that was not stored releases its cases through
                                    // reNULL, the same as a cancelled SelectCases or NewAct
                                    // dialog.
                                    reNULL(selectWindow.Act, window.idcase);
                                }
                            }
                            else
                            {
                                reNULL(selectWindow.Act, window.idcase);
                            }
                        }                        

                    }
                    else
                    {
                        reNULL(window.Act, window.idcase);
                    }                    

                }
                catch (Exception exc)
                {
                    // Any failure inside the block is reported. An empty selection gets its own
                    // message instead of the exception text.
                    if ((LPUView)listBox1.SelectedItem == null)
                        MessageBox.Show("Выберите ЛПУ");
                    else
                        MessageBox.Show(exc.Message);
                }
            }
            else
            {
                MessageBox.Show("Случаи для актов не должны быть более чем в двух разных годах");
            }
        }

        /// <summary>
        /// Resets ID_AKT from 0 to NULL on sank rows covered by the act's period, organisation,
        /// source and types. When Act is null nothing happens. A null idcase would make Count()
        /// throw ArgumentNullException.
        /// </summary>
        public void reNULL(Act Act, int[] idcase)
        {
            if (Act != null)
            {
                // The period runs from the first day of the start month to the last day of the end
                // month. Both dates are built as day-month-year strings and parsed with the
                // current culture.
                DateTime ds = Convert.ToDateTime("01-" + (Act.Month) + "-" + Act.Year);
                string lastday = Convert.ToString(Utils.getLastDayOfMonth(Act.YearEnd, Act.MonthEnd));
                DateTime de = Convert.ToDateTime(lastday + "-" + (Act.MonthEnd) + "-" + Act.YearEnd);
                int ekmp = 0;
                // Maps the expertise type to S_TIP. Types 0–2 give 2, types 3–5 give 3 and type 6
                // gives 1; any other type, such as 7, keeps 0.
                if (Act.ExpTypeId >= 0 && Act.ExpTypeId <= 2) ekmp = 2;                                          
                if (Act.ExpTypeId >= 3 && Act.ExpTypeId <= 5) ekmp = 3;
                if (Act.ExpTypeId == 6) ekmp = 1;
                int company = Convert.ToInt32(App.Current.config["company"]);
                // S_IST is 2 for company 45 and 1 for every other company.
                int fr = 0;
                if (company == 45) fr = 2;
                else fr = 1;
                using (var worker = new DbWorker(sank.Current)) 
                {
                    var command = worker.CreateCommand();
                    // An empty idcase array resets every matching row in the period in one
                    // statement. Otherwise one statement runs per case id, each also filtered on
                    // IDCASE.
                    if (idcase.Count() == 0)
                    {
                        command.CommandText = string.Format(@"Update sank set ID_AKT=NULL where DATE_REPORT >='{0}' and DATE_REPORT<='{1}' and MCOD={2}  
                                                        and ID_AKT=0 and S_IST={3} and USL_OK={4} and S_TIP={5}", ds, de, Act.MedOrgCode, fr, Act.MTypeId, ekmp);
                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        for (int j = 0; j < idcase.Count(); j++)
                        {
                            command.CommandText = string.Format(@"Update sank set ID_AKT=NULL where DATE_REPORT >='{0}' and DATE_REPORT<='{1}' and MCOD={2}  
                                                        and ID_AKT=0 and S_IST={3} and USL_OK={4} and S_TIP={5} and IDCASE={6}", ds, de, Act.MedOrgCode, fr, Act.MTypeId, ekmp, idcase[j]);
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }   
        }

        private void OptionsClick(object sender, RoutedEventArgs e)
        {
            Settings window = new Settings();
            window.ShowDialog();
        }

        private void dataGrid1_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Replaces the PolDb connection through ConnectionWindow. On OK it syncs the DateView
        /// period with the month and year combos, then persists the new connection string.
        /// </summary>
        private void ChangeDbClick(object sender, RoutedEventArgs e)
        {
           ConnectionWindow window = new ConnectionWindow(PolDb.Current);
            if (window.ShowDialog() == true)
            {
                ((DateView)DataContext).Month = comboBox3.SelectedIndex + 1;
                ((DateView)DataContext).Year = Convert.ToInt32(cmbYear.Text);
                // The new connection string is written to the config under the year chosen in
                // cmbYear, the key the readers use.
                App.Current.config["polconstr" + cmbYear.Text] = PolDb.Current.ConnectionString;
                // Writes the changed config to its store.
                App.Current.config.Save();
                
            }
        }

        /// <summary>
        /// Same flow as ChangeDbClick, but for StacDb.
        /// </summary>
        private void ChangeStacDb(object sender, RoutedEventArgs e)
        {
            ConnectionWindow window = new ConnectionWindow(StacDb.Current);
            if (window.ShowDialog() == true)
            {
                ((DateView)DataContext).Month = comboBox3.SelectedIndex + 1;
                ((DateView)DataContext).Year = Convert.ToInt32(cmbYear.Text);
                // Saved under stacconstr plus the chosen year, as the readers expect.
                App.Current.config["stacconstr" + cmbYear.Text] = StacDb.Current.ConnectionString;
                // Writes the changed config to its store.
                App.Current.config.Save();              
            }
        }

        /// <summary>
        /// Same flow for DispDb, but the key has no year suffix, so one connection string serves
        /// every year.
        /// </summary>
        private void ChangeDispDb(object sender, RoutedEventArgs e) 
        {
            ConnectionWindow window = new ConnectionWindow(DispDb.Current);
            if (window.ShowDialog() == true)
            {
                ((DateView)DataContext).Month = comboBox3.SelectedIndex + 1;
                ((DateView)DataContext).Year = Convert.ToInt32(cmbYear.Text);
                App.Current.config["dispconstr"] = DispDb.Current.ConnectionString;
                // Writes the changed config to its store.
                App.Current.config.Save();
            }
        }

        /// <summary>
        /// Opens the double-clicked act for editing. A click that leaves no Act selected does
        /// nothing.
        /// </summary>
        private void dataGrid2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Act item = dataGrid2.SelectedItem as Act;
            if (item != null)
            {                  
                // Events are loaded before the editor opens, because the act's expertises refer to
                // them.
                Act.LoadEvents(new[] { item });
                ActEditing window = new ActEditing(item.ExpTypeId);
                window.grid1.DataContext = item;

                // The check box is set only when both the month and the year of ActReportsDate
                // differ from DateStarts. For example, March of one year against May of the next
                // gives true, while March against May of the same year gives false.
                window.cb.IsChecked = item.ActReportsDate.Month == item.DateStarts.Month ||                     
                    item.ActReportsDate.Year == item.DateStarts.Year ? false : true;

                window.ShowDialog();

                // The PolDb connection is closed once the editor has been dismissed.
                PolDb.Current.CloseCon(PolDb.Current.ConnectionString);
            }
        }

        /// <summary>
        /// Exports the acts in the current DateView to an XML file chosen by the user.
        /// </summary>
        private void GenXMLClick(object sender, RoutedEventArgs ea)
        {
            FileDialog Fdialog = new SaveFileDialog();
           
            Fdialog.Filter = "XML Files (*.xml)|*.xml";
            if (Fdialog.ShowDialog() == true)
            {
                DateView model = (DateView)DataContext;
                
                // The declaration names windows-1251, and Save writes the file in that encoding.
                XDocument doc = new XDocument(new XDeclaration("1.0", "windows-1251", "yes"), new XElement("root"));
                IEnumerable<Act> acts = model.Acts;
                // Acts of expertise type 6 are left out, both here and in the loop. Events are
                // loaded first because each expertise's Event supplies attributes below.
                Act.LoadEvents(acts.Where(a => a.ExpTypeId != 6));
                foreach (Act item in acts.Where(a => a.ExpTypeId != 6))
                {
                    // Null strings are written as empty attributes, and null EconId or DirectId as
                    // 0, so every attribute is always present.
                    XElement actElem = new XElement("Act",
                                new XAttribute("MOCode", item.MedOrgCode), new XAttribute("ExpertId", item.ExpertId),
                                new XAttribute("ExpTypeId", item.ExpTypeId), new XAttribute("MTypeId", item.MTypeId),
                                new XAttribute("ReasonId", item.ReasonId), new XAttribute("ActNumber", item.ActNumber),
                                new XAttribute("Month", item.Month), new XAttribute("Year", item.Year),
                                new XAttribute("MonthEnd", item.MonthEnd), new XAttribute("YearEnd", item.YearEnd),
                                new XAttribute("OwnerId", item.OwnerId), new XAttribute("DateStarts", item.Year),
                                new XAttribute("ReportNumber", item.ReportNumber == null ? "" : item.ReportNumber), 
                                new XAttribute("PurposeExp", item.PurposeExp == null ? "" : item.PurposeExp),
                                new XAttribute("DateStartExp", item.DateStartExp), 
                                new XAttribute("DateEndExp", item.DateEndExp),
                                new XAttribute("MedDocId", item.MedDocId), 
                                new XAttribute("DopDoc", item.DopDoc == null ? "" : item.DopDoc),
                                new XAttribute("Conclusion", item.Conclusion == null ? "" : item.Conclusion), 
                                new XAttribute("Recommendation", item.Recommendation == null ? "" : item.Recommendation), 
                                new XAttribute("EconID", item.EconId == null ? 0 : item.EconId), 
                                new XAttribute("DirectID", item.DirectId == null ? 0 : item.DirectId), 
                                new XAttribute("ActReportsDate", item.ActReportsDate));


                    XElement exps = new XElement("Expertises");
                    foreach (Expertise exp in item.Expertises)
                    {
                        // PolicyNumber, DocNumber, StartDate, RepStartDate and CodeOsnDiag are the
                        // fields LoadActRegistry later uses to find the case again.
                        exps.Add(new XElement("Expertise", 
                            new XAttribute("SanctionId", exp.SanctionId), new XAttribute("UseFine", exp.UseFine), 
                            new XAttribute("ViolationComment", exp.ViolationComment == null ? "" : exp.ViolationComment),
                            new XAttribute("CodeOsnDiag", exp.Event.Diag), new XAttribute("OsnDiag", exp.OsnDiag),
                            new XAttribute("DopDiag", exp.DopDiag),
                            new XAttribute("Doctor", exp.Doctor), new XAttribute("nfptp",exp.nfptp), new XAttribute("S_OSN",exp.Sanction.Kod), 

                            //для формирования запроса к базам
                            new XAttribute("PolicyNumber", exp.Event.PolicyNumber), new XAttribute("DocNumber", exp.Event.DocNumber), 
                            new XAttribute("StartDate", exp.Event.StartDate), new XAttribute("RepStartDate", exp.Event.RepStartDate)
                            ));
                    }
                    actElem.Add(exps);
                    doc.Root.Add(actElem);
                }
                doc.Save(Fdialog.FileName);
                // Shown only after the file has been saved.
                MessageBox.Show("ВСЁ");
            }
        }


        /// <summary>
        /// Imports acts from an XML file. Each root child becomes an Act whose expertises are
        /// matched to case ids in a source database before the act and its expertises are inserted.
        /// </summary>
        private void LoadActRegistry(object sender, RoutedEventArgs e)
        {
            // Each query must return exactly one id for the expertise's case. Dapper binds the @
            // names to properties of the parameter object.
            string polQuery = @"    select s.ID_STATTALON from STATTALON s join REPORT r on s.ID_REPORT=r.ID_REPORT
                                where r.ECONOMSTATE=4 and SN_POL=@PolicyNumber and NUB_K=@DocNumber and D_ZA=@StartDate and r.StartDate=@RepStartDate and s.OGRN=@OGRN and D_OS=@Diag";
            string stacQuery = @"   select s.id_ill from stacion s join reports r on r.REPN=s.REPN
                                where r.SEE1=1 and r.SEE2=1 and s.number=@PolicyNumber and s.nomib=@DocNumber and s.in_stac=@StartDate and r.date_beg=@RepStartDate";
            string ambQuery = @"  select c.Id from Cases c
                                where c.HistoryNumber=@DocNumber and c.StartDate=@StartDate and c.MOCode=@MOCode";
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "XML Files (*.xml)|*.xml";
            if (dialog.ShowDialog() == true)
            {
                XElement loadDoc;
                using (var reader = XmlReader.Create(dialog.FileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    loadDoc = XElement.Load(reader);
                // Every direct child of the root is treated as an act. Only the attributes read
                // below are used, and the rest of the exported ones are ignored.
                var actList = loadDoc.Elements();

                foreach (var it in actList) 
                {
                    Act loadAct = new Act 
                    {                        
                        MedOrgCode = Convert.ToInt32(it.Attribute("MOCode").Value),                      
                        ExpertId = Convert.ToInt32(it.Attribute("ExpertId").Value),
                        ExpTypeId = Convert.ToInt32(it.Attribute("ExpTypeId").Value),
                        MTypeId = Convert.ToInt32(it.Attribute("MTypeId").Value),
                        ReasonId = Convert.ToInt32(it.Attribute("ReasonId").Value),                        
                        ActNumber = it.Attribute("ActNumber").Value,
                        Month = Convert.ToInt16(it.Attribute("Month").Value),
                        Year = Convert.ToInt16(it.Attribute("Year").Value),
                        OwnerId = Convert.ToInt32(it.Attribute("OwnerId").Value)
                    };

                    loadAct.Expertises = new List<Expertise>();

                    foreach (var exp in it.Element("Expertises").Elements())
                    {
                        Expertise expert = new Expertise 
                        {
                            SanctionId = Convert.ToInt32(exp.Attribute("SanctionId").Value),
                            UseFine = Convert.ToBoolean(exp.Attribute("UseFine").Value),
                            Event = new Event
                            {
                                PolicyNumber = exp.Attribute("PolicyNumber").Value,
                                DocNumber = exp.Attribute("DocNumber").Value,
                                StartDate = Convert.ToDateTime(exp.Attribute("StartDate").Value),
                                RepStartDate = Convert.ToDateTime(exp.Attribute("RepStartDate").Value),
                                Diag = exp.Attribute("CodeOsnDiag").Value
                            }
                        };

                        // The source database depends on MTypeId. Type 3 uses PolDb matched by
                        // OGRN, type 4 uses AmbDbEx matched by organisation code, and other types
                        // use StacDb. Type 30 and types 300–309, where MTypeId/10 is 30, skip the
                        // lookup and keep the default ForeignId.
                        if (loadAct.MTypeId == 3)
                        {
                            using (var worker = new DbWorker(PolDb.Current))
                            {
                                var res = worker.Connection.Query<int>(polQuery, new
                                {
                                    expert.Event.PolicyNumber,
                                    expert.Event.DocNumber,
                                    expert.Event.StartDate,
                                    expert.Event.RepStartDate,
                                    expert.Event.Diag,
                                    loadAct.MedOrg.OGRN
                                });
                                // Zero or several matches throw. The exception is not caught here,
                                // so the import stops, but acts already inserted earlier in the
                                // file remain.
                                if (res.Count() == 1) expert.ForeignId = res.First();
                                else throw new Exception("!=1");
                            }
                        }
                        else if (loadAct.MTypeId != 30 && loadAct.MTypeId/10 != 30)
                        {
                            if (loadAct.MTypeId == 4) 
                                {
                                    using (var worker = new DbWorker(AmbDbEx.Current))
                                    {
                                        var res = worker.Connection.Query<int>(ambQuery, new
                                        {
                                            expert.Event.DocNumber,
                                            expert.Event.StartDate,
                                            MOCode = loadAct.MedOrg.Code
                                        });
                                        if (res.Count() == 1) expert.ForeignId = res.First();
                                        else throw new Exception("!=1");
                                    }
                                }
                                else 
                                {   using (var worker = new DbWorker(StacDb.Current))
                                    {
                                        // Event is passed directly as the parameter object, so its
                                        // property names must match the @ names in stacQuery.
                                        var res = worker.Connection.Query<int>(stacQuery, expert.Event);
                                        if (res.Count() == 1) expert.ForeignId = res.First();
                                        else throw new Exception("!=1");
                                    }
                                }
                        }
                        // The act is inserted only after all its expertises are resolved. A failed
                        // lookup therefore leaves that act out entirely.
                        loadAct.Expertises.Add(expert);
                    }
                    
                    // Builds the start date as year-month-01 without zero padding, so month 3
                    // gives "-3-01".
                    string datestart = loadAct.Year + "-" + loadAct.Month + "-" + "01";

                    using (var worker = new DbWorker(ActsDb.Current))
                    {
                        string insertActsQuery = @"insert Acts (MedOrgCode, ExpertId, ExpTypeId, MTypeId, ReasonId, ActNumber, Month, Year, OwnerId,DateStarts)
                                values (@MedOrgCode, @ExpertId, @ExpTypeId, @MTypeId, @ReasonId, @ActNumber, @Month, @Year, @OwnerId,'" + datestart + "'); select cast(SCOPE_IDENTITY() as int)";
                        string insertExpsQuery = @"insert Expertises (SanctionId, ActId, UseFine, ForeignId) values (@SanctionId, @ActId, @UseFine, @ForeignId)";

                        // The insert and SCOPE_IDENTITY run in one batch, so the returned id is
                        // the new act's. Single expects exactly that one value.
                        loadAct.Id = worker.Connection.Query<int>(insertActsQuery, loadAct).Single();
                    
                        foreach (Expertise ex in loadAct.Expertises) 
                        {
                            // Each expertise gets the new act's id before its row is inserted.
                            ex.ActId = loadAct.Id;
                            worker.Connection.Execute(insertExpsQuery, ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the same Settings dialog as OptionsClick.
        /// </summary>
        private void ChangeSMOCkick(object sender, RoutedEventArgs e)
        {
            Settings window = new Settings();
            window.ShowDialog();
        }

               
    }
}
