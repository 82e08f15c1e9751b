/*
 * Loads reference tables from two databases into in-memory dictionaries and publishes them as
 * application-wide WPF resources. One shared instance lives in the static Current field, and the
 * constructor only sets a schema with the Expertise type registered. Either LoadLists overload
 * opens a worker on this database for most tables and another on AmbDbEx.Current for diagnoses. It
 * then reassigns every dictionary field and writes the results into App.Current.Resources once
 * both workers are disposed. The overloads differ only in the Sanctions query. Until one of them
 * runs, every dictionary field is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DbFramework;

namespace ActsExpertise
{
	public class ActsDb : SqlDbBase
	{
		/// <summary>
		/// These lookup tables are keyed by the integer id column of each table. Each LoadLists
		/// call replaces the dictionary instances rather than updating them, so references taken
		/// earlier keep the previous data.
		/// </summary>
		public IDictionary<int, Sanction> Sanctions;
		public IDictionary<int, Reason> Reasons;
		public IDictionary<int, Expert> Experts;
		public IDictionary<int, MO> MedOrgs;
		public IDictionary<int, string> SMOs;
		public IDictionary<int, string> MTypes;
		public IDictionary<int, string> ExpTypes;

		/// <summary>
		/// Keyed by the diagnosis code string rather than an id, and filled from the
		/// AmbDbEx.Current database rather than this one.
		/// </summary>
		public IDictionary<string, Diags> Diags;

		public IDictionary<int, MedDoc> MedDocs; 
		public IDictionary<int, Economist> Economists;
		public IDictionary<int, Director> Directors;
		public IDictionary<int, ParamGroup> ParamGroups;

		/// <summary>
		/// The schema registers only the Expertise type; the lookup tables below are read with raw
		/// SQL, not through the schema.
		/// </summary>
		public ActsDb()
		{
			var schema = new DbSchema();
            schema.RegisterType(typeof(Expertise));
            Schema = schema;
		}

		public void LoadLists(bool mek)
		{
			// The da worker reads from AmbDbEx.Current and serves only the Diags query; db reads
			// from this database for every other table.
			using (var da = new DbWorker(AmbDbEx.Current))
			using (var db = new DbWorker(this))
			{
                // The flag becomes 0 or 1 and is appended to the Sanctions query, so mek=true
                // gives "where forMEK=1" and mek=false gives "where forMEK=0".
                int forMek = 0;
                if (mek) forMek = 1;

				// ToDictionary throws if two rows share a key, so each id column must be unique.
				// On such a failure the load stops, fields assigned before it hold the new data
				// and later ones keep the old.
				MedOrgs = db.Select("select Code,ShortName,Name,OGRN,Address,GlVrach from MO")
					.ToDictionary(r => r.GetInt32(0), r => new MO { Code = r.GetInt32(0), ShortName = r.GetString(1), Name = r.GetString(2), OGRN = r.GetInt64(3), Address = r.GetString(4),GlVrach = r.GetString(5) });
				SMOs = db.Select("select Code,ShortName from SMO")
					.ToDictionary(r => r.GetInt32(0), r => r.GetString(1));
				MTypes = db.Select("select Id,Text from MTypes")
					.ToDictionary(r => r.GetInt32(0), r => r.GetString(1));
				ExpTypes = db.Select("select Id,Text from ExpTypes")
					.ToDictionary(r => r.GetInt32(0), r => r.GetString(1));
				Reasons = db.Select(@"select Id,Text,mask from Reasons")
					.ToDictionary(r => r.GetInt32(0), r => new Reason { Id = r.GetInt32(0), Text = r.GetString(1), mask = r.GetInt32(2) });
				Experts = db.Select("select ExpertId, FullName, Speciality, fromTFOMS from Experts")
					.ToDictionary(r => r.GetInt32(0), r => new Expert { ExpertId = r.GetInt32(0), FullName = r.GetString(1), Speciality = r.GetString(2), FromTFOMS = Convert.ToByte(r.GetByte(3)) });
				// Description uses "as string", so a non-string value such as DBNull becomes null.
				// DEsank becomes DateTime.MinValue when the column is DBNull, because
				// Convert.ToDateTime(null) returns MinValue. DSsank is read without a DBNull
				// check.
				Sanctions = db.Select("select Id,Kod,Code,nfpMultiplier,FineMultiplier,Description,Type,DSsank,DEsank from Sanctions where forMEK=" + forMek)
					.ToDictionary(r => r.GetInt32(0), r => new Sanction
					{Id = r.GetInt32(0),Kod= r.GetInt32(1),Code=r.GetString(2),nfpMultiplier=r.GetDecimal(3),FineMultiplier=r.GetDecimal(4),Description=r[5] as string,Type=r.GetInt32(6), DSsank = r.GetDateTime(7), DEsank = r[8] is System.DBNull?Convert.ToDateTime(null):r.GetDateTime(8)});


				// Codes containing v, w or y are left out of the diagnosis list by the LIKE
				// filters.
				Diags = da.Select("select Code, Name from Diags where Code not like '%v%' and Code not like '%w%' and Code not like '%y%'")
					.ToDictionary(r => r.GetString(0), r => new Diags { Code = r.GetString(0), Name = r.GetString(1) });

				MedDocs = db.Select("select Id, MedDoc from MedDoc")
					.ToDictionary(r => r.GetInt32(0), r => new MedDoc {Id = r.GetInt32(0), MedDocName = r.GetString(1)});

				Economists = db.Select("select Id, FullName from Economists")
					.ToDictionary(r => r.GetInt32(0), r => new Economist {ID = r.GetInt32(0), FullName = r.GetString(1)});

				Directors = db.Select("select Id, FullName from Directors")
					.ToDictionary(r => r.GetInt32(0), r => new Director { ID = r.GetInt32(0), FullName = r.GetString(1) });

				ParamGroups = db.Select("select Id, FullName from ParamGroups")
					.ToDictionary(r => r.GetInt32(0), r => new ParamGroup { ID = r.GetInt32(0), FullName = r.GetString(1) });
			}

			// Publishing happens after the using block, so every field is already filled. MTypes
			// and ExpTypes go in as dictionaries, MedOrgs and Sanctions as value collections, and
			// the rest as default collection views. SMOs is loaded but not published.
			App.Current.Resources["MTypes"] = MTypes;
			App.Current.Resources["ExpTypes"] = ExpTypes;
			App.Current.Resources["MedOrgs"] = MedOrgs.Values;
			App.Current.Resources["Sanctions"] = Sanctions.Values;
			// GetDefaultView returns the view WPF keeps for a given collection. Each load creates
			// new dictionaries, so every call yields a new view that replaces the resource entry.
			App.Current.Resources["Experts"] = System.Windows.Data.CollectionViewSource.GetDefaultView(Experts.Values);
			App.Current.Resources["Reasons"] = System.Windows.Data.CollectionViewSource.GetDefaultView(Reasons.Values);
			App.Current.Resources["Diags"] = System.Windows.Data.CollectionViewSource.GetDefaultView(Diags.Values);
			App.Current.Resources["MedDocs"] = System.Windows.Data.CollectionViewSource.GetDefaultView(MedDocs.Values);
			App.Current.Resources["Economists"] = System.Windows.Data.CollectionViewSource.GetDefaultView(Economists.Values);
			App.Current.Resources["Directors"] = System.Windows.Data.CollectionViewSource.GetDefaultView(Directors.Values);
			App.Current.Resources["ParamGroups"] = System.Windows.Data.CollectionViewSource.GetDefaultView(ParamGroups.Values);
		}

        /// <summary>
        /// Same steps as LoadLists(bool) except that the Sanctions query has no forMEK filter, so
        /// sanctions of both kinds are loaded together.
        /// </summary>
        public void LoadLists()
        {
            using (var da = new DbWorker(AmbDbEx.Current))
            using (var db = new DbWorker(this))
            {
                
                MedOrgs = db.Select("select Code,ShortName,Name,OGRN,Address,GlVrach from MO")
                    .ToDictionary(r => r.GetInt32(0), r => new MO { Code = r.GetInt32(0), ShortName = r.GetString(1), Name = r.GetString(2), OGRN = r.GetInt64(3), Address = r.GetString(4), GlVrach = r.GetString(5) });
                SMOs = db.Select("select Code,ShortName from SMO")
                    .ToDictionary(r => r.GetInt32(0), r => r.GetString(1));
                MTypes = db.Select("select Id,Text from MTypes")
                    .ToDictionary(r => r.GetInt32(0), r => r.GetString(1));
                ExpTypes = db.Select("select Id,Text from ExpTypes")
                    .ToDictionary(r => r.GetInt32(0), r => r.GetString(1));
                Reasons = db.Select(@"select Id,Text,mask from Reasons")
                    .ToDictionary(r => r.GetInt32(0), r => new Reason { Id = r.GetInt32(0), Text = r.GetString(1), mask = r.GetInt32(2) });
                Experts = db.Select("select ExpertId, FullName, Speciality, fromTFOMS from Experts")
                    .ToDictionary(r => r.GetInt32(0), r => new Expert { ExpertId = r.GetInt32(0), FullName = r.GetString(1), Speciality = r.GetString(2), FromTFOMS = Convert.ToByte(r.GetByte(3)) });
                // Without the filter, rows from both forMEK groups share one dictionary, so their
                // Id values must not collide or ToDictionary throws.
                Sanctions = db.Select("select Id,Kod,Code,nfpMultiplier,FineMultiplier,Description,Type,DSsank,DEsank from Sanctions")
                    .ToDictionary(r => r.GetInt32(0), r => new Sanction
                    { Id = r.GetInt32(0), Kod = r.GetInt32(1), Code = r.GetString(2), nfpMultiplier = r.GetDecimal(3), FineMultiplier = r.GetDecimal(4), Description = r[5] as string, Type = r.GetInt32(6), DSsank = r.GetDateTime(7), DEsank = r[8] is System.DBNull ? Convert.ToDateTime(null) : r.GetDateTime(8) });


                Diags = da.Select("select Code, Name from Diags where Code not like '%v%' and Code not like '%w%' and Code not like '%y%'")
                    .ToDictionary(r => r.GetString(0), r => new Diags { Code = r.GetString(0), Name = r.GetString(1) });

                MedDocs = db.Select("select Id, MedDoc from MedDoc")
                    .ToDictionary(r => r.GetInt32(0), r => new MedDoc { Id = r.GetInt32(0), MedDocName = r.GetString(1) });

                Economists = db.Select("select Id, FullName from Economists")
                    .ToDictionary(r => r.GetInt32(0), r => new Economist { ID = r.GetInt32(0), FullName = r.GetString(1) });

                Directors = db.Select("select Id, FullName from Directors")
                    .ToDictionary(r => r.GetInt32(0), r => new Director { ID = r.GetInt32(0), FullName = r.GetString(1) });

                ParamGroups = db.Select("select Id, FullName from ParamGroups")
                    .ToDictionary(r => r.GetInt32(0), r => new ParamGroup { ID = r.GetInt32(0), FullName = r.GetString(1) });
            }

            // These are the same resource keys the flagged overload writes, so whichever overload
            // ran last decides what the UI sees.
            App.Current.Resources["MTypes"] = MTypes;
            App.Current.Resources["ExpTypes"] = ExpTypes;
            App.Current.Resources["MedOrgs"] = MedOrgs.Values;
            App.Current.Resources["Sanctions"] = Sanctions.Values;
            App.Current.Resources["Experts"] = System.Windows.Data.CollectionViewSource.GetDefaultView(Experts.Values);
            App.Current.Resources["Reasons"] = System.Windows.Data.CollectionViewSource.GetDefaultView(Reasons.Values);
            App.Current.Resources["Diags"] = System.Windows.Data.CollectionViewSource.GetDefaultView(Diags.Values);
            App.Current.Resources["MedDocs"] = System.Windows.Data.CollectionViewSource.GetDefaultView(MedDocs.Values);
            App.Current.Resources["Economists"] = System.Windows.Data.CollectionViewSource.GetDefaultView(Economists.Values);
            App.Current.Resources["Directors"] = System.Windows.Data.CollectionViewSource.GetDefaultView(Directors.Values);
            App.Current.Resources["ParamGroups"] = System.Windows.Data.CollectionViewSource.GetDefaultView(ParamGroups.Values);
        }

		/// <summary>
		/// The instance is created when the class is initialized, but its lists stay null until a
		/// LoadLists call.
		/// </summary>
		public static ActsDb Current = new ActsDb();
	}
}
