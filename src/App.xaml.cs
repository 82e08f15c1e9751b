/*
 * Prepares the application at startup and brings its database up to date. OnStartup opens
 * config.xml and points each database context at a connection string, picking the year-keyed
 * strings by the year of the previous month. It then tests the main connection and runs three
 * update passes in order: versioned scripts from dbupdate.xml, one-shot SQL from FastUpdate.xml,
 * and an expert list imported from an Excel workbook. Next it checks the decimal separator, loads
 * lists and publishes month names as a resource. The update passes work through DbWorker commands,
 * and SetQuery binds positional parameters for the import.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DbFramework;
using Excel = Microsoft.Office.Interop.Excel;

using System.Linq;
using System.Linq.Expressions;

using System.IO;
using System.Xml.Linq;
using System.Threading;
using System.Globalization;

using System.Windows.Resources;



namespace ActsExpertise
{
    public partial class App : Application
    {
        /// <summary>
        /// Must be opened before any config[...] lookup; OnStartup does this first.
        /// </summary>
        public ConfigFile config = new ConfigFile();
        /// <summary>
        /// Compared with max(version) in updatelog to decide which dbupdate.xml blocks still need
        /// to run.
        /// </summary>
        public const int AppVersion = 19;
        public const string AppSubVersion = ".1";
        protected override void OnStartup(StartupEventArgs e)
        {
            // In January month becomes 0 and the year steps back by one, so
            // "polconstr"/"stacconstr" keys for the prior year are used.
            int month = DateTime.Now.Month - 1;
           
            int year = DateTime.Now.Year;
            if (month == 0)
            {
                year--;
            }
            config.Open("config.xml");
            ActsDb.Current.ConnectionString = config["actsconstr"];
            PolDb.Current.ConnectionString = config["polconstr" + year.ToString()];
            DispDb.Current.ConnectionString = config["dispconstr"];
            StacDb.Current.ConnectionString = config["stacconstr" + year.ToString()];
            AmbDbEx.Current.ConnectionString = config["ambconstr"];
            sank.Current.ConnectionString = config["actsconstr"];

            ActsDb.Current.TestConnection();
            // Runs only after TestConnection and before LoadLists, so lists are read from the
            // updated schema.
            UpdateDb("dbupdate.xml");
			FastUpdate("FastUpdate.xml");
            UpdateExperts("EKMPFull.xls");

            // Only the first character of the current culture's separator is checked; any other
            // value ends the process here, after the database updates have already run.
            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0] != '.')
            {
                MessageBox.Show("Установите точку разделителем дробной части для корректной работы приложения");
                System.Environment.Exit(0);
            }

            ActsDb.Current.LoadLists();

            // Month number/name pairs stored under the "Months" resource key for binding
            // elsewhere.
            Resources["Months"] = new List<KeyValuePair<int, string>>()
            {       new KeyValuePair<int, string>(1, "Январь"),
                    new KeyValuePair<int, string>(2, "Февраль"),
                    new KeyValuePair<int, string>(3, "Март"),
                    new KeyValuePair<int, string>(4, "Апрель"),
                    new KeyValuePair<int, string>(5, "Май"),
                    new KeyValuePair<int, string>(6, "Июнь"),
                    new KeyValuePair<int, string>(7, "Июль"),
                    new KeyValuePair<int, string>(8, "Август"),
                    new KeyValuePair<int, string>(9, "Сентябрь"),
                    new KeyValuePair<int, string>(10, "Октябрь"),
                    new KeyValuePair<int, string>(11, "Ноябрь"),
                    new KeyValuePair<int, string>(12, "Декабрь"),
            };
        }

        public static App Current
        {
            // Casts Application.Current to App so config and other instance members can be reached
            // without a cast at each use.
            get
            {
                return (App)Application.Current;
            }
        }


        public void UpdateExperts(string filename)
        {
			// The path is built from the current directory and a fixed name, not from the filename
			// argument; with no workbook the import is skipped.
			if (!File.Exists(Environment.CurrentDirectory+"/EKMPFull.xls"))
					return;
            using (var _Db = new DbWorker(sank.Current))
            {
                var oXL = new Excel.Application();
                var cmd = _Db.CreateCommand();
				var workbook	=	oXL.Workbooks.Open(Environment.CurrentDirectory+"/EKMPFull.xls");
                Excel.Worksheet _Wo = oXL.Worksheets[1];
                string expertId,speciality,lastName,firstName,middleName;
                DateTime editingDate;
                // Data starts on row 2 and stops at the first row whose column 2 converts to null.
                for(int i=2;Convert.ToString(_Wo.Cells[i,2].Value2) != null;i++)
                {
                    expertId = Convert.ToString(_Wo.Cells[i, 2].Value2);
                    lastName = Convert.ToString(_Wo.Cells[i, 6].Value2);
                    firstName = Convert.ToString(_Wo.Cells[i, 7].Value2);
                    middleName = Convert.ToString(_Wo.Cells[i, 8].Value2);
                    speciality = Convert.ToString(_Wo.Cells[i, 13].Value2);
                    // Excel may hand a date back as an OLE Automation double or as text; each form
                    // is converted separately.
                    editingDate = _Wo.Cells[i, 24].Value2 is double ? DateTime.FromOADate(_Wo.Cells[i, 24].Value2) : Convert.ToDateTime(Convert.ToString(_Wo.Cells[i, 24].Value2));

                    // A zero from ExecuteScalar, including the null returned when no row matches,
                    // means this id/speciality/name combination was not found.
                    SetQuery(cmd, "select * from Experts where expertID=@p0 and speciality=@p1 and  fullname like @p2", expertId, speciality, lastName + " " + firstName + " " + middleName);
                    cmd.ExecuteNonQuery();
                    if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                    {
                        // Second lookup ignores the id: the same name and speciality under another
                        // id only gets spr_id updated.
                        SetQuery(cmd, "select * from Experts where  fullname like @p0 and speciality=@p1", lastName + " " + firstName + " " + middleName, speciality);
                        cmd.ExecuteNonQuery();
                        if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                        {
                           
                            string fullName =  lastName +" " + firstName+" " + middleName;

                            // Third lookup decides whether the id is already taken by a different
                            // person.
                            SetQuery(cmd, "select * from Experts where ExpertID=@p0", expertId);
                            cmd.ExecuteNonQuery();
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                SetQuery(cmd, @"insert into Experts (ExpertId,FullName,Speciality,EditingDate,FromTfoms,Spr_Id) 
                                                            values (@p0,@p1,@p2,@p3,0,@p4)", expertId, fullName, speciality, editingDate, expertId);
                                cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                // When the id is taken, a "0" is appended: id "123" is stored as
                                // "1230" while Spr_Id keeps "123".
                                SetQuery(cmd, @"insert into Experts (ExpertId,FullName,Speciality,EditingDate,FromTfoms,Spr_Id) 
                                                            values (@p0,@p1,@p2,@p3,0,@p4)", expertId + "0", fullName, speciality, editingDate, expertId);
                                cmd.ExecuteNonQuery();
                            }
                            
                        }
                        else
                        {
                            SetQuery(cmd, "update Experts set spr_id=@p0  where Speciality=@p1 and   fullname like @p2", expertId, speciality, lastName + " " + firstName + " " + middleName);
                            cmd.ExecuteNonQuery();
                        }



                    }
                    else
                    {
                        SetQuery(cmd, "update Experts set spr_id=@p0  where fullname like @p1 and speciality=@p2", expertId, lastName + " " + firstName + " " + middleName, speciality);
                        cmd.ExecuteNonQuery();
                    }
                    
                }
                // Excel is closed before the file is deleted, which it holds open while the
                // workbook is loaded.
                oXL.Quit();
				Thread.Sleep(100);
            }
			try{
			// Removing the workbook makes the import run once per delivered file; deletion errors
			// are ignored.
			File.Delete(Environment.CurrentDirectory+"/EKMPFull.xls");
			}catch(Exception err)	{	}
		Thread.Sleep(50);	
        }

        private static void SetQuery(System.Data.Common.DbCommand cmd, string sql, params object[] values)
        {
            // The command object is reused across queries, so old parameters must be cleared
            // first.
            cmd.Parameters.Clear();
            cmd.CommandText = sql;
            for (int n = 0; n < values.Length; n++)
            {
                var parameter = cmd.CreateParameter();
                // Values bind positionally: the first argument becomes @p0, the second @p1, and so
                // on; nulls are sent as DBNull.
                parameter.ParameterName = "@p" + n;
                parameter.Value = values[n] ?? DBNull.Value;
                cmd.Parameters.Add(parameter);
            }
        }

			
		
		public void FastUpdate(string filename)
        {
			// Nothing is version-checked here: every update element's text runs as SQL whenever
			// the file exists.
			if (!File.Exists(Environment.CurrentDirectory.ToString()+"/"+filename))
					return;
            using (var _Db = new DbWorker(sank.Current))
            {
                var cmd = _Db.CreateCommand();
				var xml = XDocument.Load(filename);
                var xRoot = xml.Element("root");
                foreach (XElement v in xRoot.Elements("update"))
                {
					cmd.CommandText = v.Value;
					cmd.ExecuteNonQuery();
				}
				Thread.Sleep(100);
            }
			try{
			// Deleting the file afterwards keeps these statements from running again on the next
			// start.
			File.Delete(Environment.CurrentDirectory.ToString()+"/"+filename);
			}catch(Exception err)	{	}
		Thread.Sleep(50);	
        }


        public void UpdateDb(string filename)
        {
            using (var _Db = new DbWorker(sank.Current))
            {
                var cmd = _Db.CreateCommand();
                cmd.CommandText = String.Format("select max(version) from updatelog");
                // The highest version recorded in updatelog is the database's current version.
                int dbver = Convert.ToInt32(cmd.ExecuteScalar());
                // A database newer than the program is left untouched and the user is warned.
                if (AppVersion < dbver)
                {
                    MessageBox.Show("Версия базы выше версии программы, обновления не будут установлены");
                    return;
                }
                if (dbver < AppVersion)
                {
                    var cmd1 = _Db.CreateCommand();
                    // Picks blocks with dbver < version <= AppVersion; with dbver 17 and
                    // AppVersion 19, blocks 18 and 19 run.
                    var q = from q1 in
                                (XDocument.Load(filename).Element("root").Elements("update"))
                            where Convert.ToInt32(q1.Attribute("version").Value) > dbver && Convert.ToInt32(q1.Attribute("version").Value) <= AppVersion
                            select q1;
                    foreach (XElement v in q)
                    {
                        // Each child element of a block holds one SQL statement, run in document
                        // order.
                        foreach(XElement z in v.Elements())
                        {
                            cmd1.CommandText = z.Value;
                            cmd1.ExecuteNonQuery();
                        }
                    
                        // Logging each version right after its block means a later run starts
                        // after the last block that completed.
                        cmd1.CommandText = "insert updatelog values (" + v.Attribute("version").Value + "," + v.Attribute("version").Value + ",CURRENT_TIMESTAMP)";
                        cmd1.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
