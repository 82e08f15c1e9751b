/*
 * Loads reference lists for selection controls: each GetItems method except the last opens a
 * DbFramework.DbWorker on sank.Current, runs one fixed SQL query and maps each row by column
 * position into a new SMO, MType, ExpType, Sanction or Expert object, collected in an
 * ObservableCollection. Column indexes in each mapping must match the order of the select list.
 * ItemOKS_ONMK instead builds a fixed in-memory list whose DiagSelect values are SQL conditions on
 * the CodeOsnDiag column, so no database call is made there.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using FirebirdSql.Data.FirebirdClient; 

namespace ActsExpertise
{
    class ItemSMO
    {
        
        public int Code { get; set; }
        public string ShortName { get; set; }
        /// <summary>
        /// Returns one SMO per matching row, in the order the database returns them; an empty
        /// result gives an empty collection.
        /// </summary>
        public static ObservableCollection<SMO> GetItems()
        {
            ObservableCollection<ActsExpertise.SMO> smo = new ObservableCollection<SMO>();

            using (DbFramework.DbWorker worker = new DbFramework.DbWorker(sank.Current))
            {
                System.Data.Common.DbCommand cmd = worker.CreateCommand();
                // LIKE '45%' keeps only rows whose Code, read as text, starts with 45, e.g. 4501
                // matches and 1450 does not.
                cmd.CommandText = string.Format("select Code,ShortName from SMO where Code like '45%'");
                System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // Column 0 is converted with Convert.ToInt32, so a NULL or non-numeric Code
                    // makes this throw and no list is returned.
                    smo.Add(new ActsExpertise.SMO { ShortName = dr[1].ToString(), Code = Convert.ToInt32(dr[0]) });
                }
            }
            return smo;
            
        }
 
    }

      class ItemMType
    {
        
        public int Id { get; set; }
        public string Text { get; set; }
        public static ObservableCollection<MType> GetItems()
        {
            ObservableCollection<MType> mtype = new ObservableCollection<MType>();
            using (DbFramework.DbWorker worker = new DbFramework.DbWorker(sank.Current))
            {
                System.Data.Common.DbCommand cmd = worker.CreateCommand();
                // Reads every row of MTypes with no ordering, so the list order is whatever the
                // database yields.
                cmd.CommandText = string.Format("SELECT Id,Text  FROM MTypes");
                System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    mtype.Add(new ActsExpertise.MType { Text = dr[1].ToString(), Id = Convert.ToInt32(dr[0]) });
                }
            }
            return mtype;
        }
      }
      class ItemExpType
      {
          
          public int Id { get; set; }
          public string Text { get; set; }
          public static ObservableCollection<ExpType> GetItems()
          {
              ObservableCollection<ExpType> exptypes = new ObservableCollection<ExpType>();
              using (DbFramework.DbWorker worker = new DbFramework.DbWorker(sank.Current))
              {
                  System.Data.Common.DbCommand cmd = worker.CreateCommand();
                  // Only the ExpTypes rows with ids 0, 1, 3 and 4 are offered; other ids never
                  // reach the list.
                  cmd.CommandText = string.Format("SELECT Id,Text  FROM ExpTypes where id in (0,1,3,4)");
                  System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                  while (dr.Read())
                  {
                      exptypes.Add(new ActsExpertise.ExpType { Text = dr[1].ToString(), Id = Convert.ToInt32(dr[0]) });
                  }
              }
              return exptypes;
          }
      }
      
      class ItemCode
      {
          
          public string Code { get; set; }
          public int Kod { get; set; }
          public string Description { get; set; }
          /// <summary>
          /// Builds the list of sanctions with a nonzero Kod that are still in force on the date
          /// de.
          /// </summary>
          public static ObservableCollection<Sanction> GetItems(DateTime ds, DateTime de)
          {
              ObservableCollection<ActsExpertise.Sanction> sanctions = new ObservableCollection<ActsExpertise.Sanction>();
                  using (DbFramework.DbWorker worker = new DbFramework.DbWorker(sank.Current))
                  {
                      System.Data.Common.DbCommand cmd = worker.CreateCommand();
                      // The concatenated text reads "kod!=0 and(DEsank>=@de or DEsank is null)": a
                      // row is kept if its DEsank is on or after de or is empty, e.g. with de on
                      // the 10th a row ending on the 9th is dropped and one ending on the 10th is
                      // kept.
                      cmd.CommandText = string.Format("select Code,Kod,Description from Sanctions where kod!=0 "+
                          "and"+
                          "(DEsank>=@de or DEsank is null)");
                      System.Data.Common.DbParameter prmDe = cmd.CreateParameter();
                      prmDe.ParameterName = "@de";
                      prmDe.Value = de;
                      cmd.Parameters.Add(prmDe);
                      System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                      while (dr.Read())
                      {
                          sanctions.Add(new ActsExpertise.Sanction { Description = dr[2].ToString(), Kod = Convert.ToInt32(dr[1]), Code = dr[0].ToString() });
                      }
                      // Returning inside the using block still disposes the worker after the
                      // result is produced.
                      return sanctions;
                  }
          }
      }
    
      class ItemExpert
      {
          
          public int ExpertId { get; set; }
          public string FullName { get; set; }
          public string Speciality { get; set; }
          public DateTime EditingDate { get; set; }
          public Byte FromTFOMS { get; set; }
          /// <summary>
          /// Builds a tab-separated display line from id, name and speciality, e.g. ExpertId 7,
          /// FullName "A", Speciality "B" gives "7 \tA \t(B)".
          /// </summary>
          public string ExpertIFS { get { return this.ExpertId + " \t" + this.FullName + " \t(" + this.Speciality + ")"; } }

          public static ObservableCollection<Expert> GetItems()
          {
              ObservableCollection<ActsExpertise.Expert> exp = new ObservableCollection<ActsExpertise.Expert>();
                  using (DbFramework.DbWorker worker = new DbFramework.DbWorker(sank.Current))
                  {
                      System.Data.Common.DbCommand cmd = worker.CreateCommand();
                      // ORDER BY FullName fixes the list order alphabetically by name as the
                      // database sorts it.
                      cmd.CommandText = string.Format("SELECT ExpertId,FullName,Speciality,EditingDate,FromTFOMS  FROM Experts order by FullName");
                      System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                      while (dr.Read())
                      {
                          // Only ExpertId, FullName and Speciality are copied into the Expert; the
                          // other selected columns are not read.
                          exp.Add(new ActsExpertise.Expert { FullName = dr[1].ToString(), ExpertId = Convert.ToInt32(dr[0]), Speciality = dr[2].ToString() });
                      }
                  }
                  return exp;
          }
          
      }

      class ItemOKS_ONMK
      {
          
          public int Kod { get; set; }
          public string Name { get; set; }
          public string Decryption { get; set; }
          public string DiagSelect { get; set; }
          /// <summary>
          /// Display text joins Name and Decryption, e.g. Name "ЭКО" and Decryption "N97, Z31.1"
          /// give "ЭКО \t(N97, Z31.1)".
          /// </summary>
          public string FullName { get { return this.Name + " \t(" + this.Decryption + ")"; } }

          /// <summary>
          /// Returns five fixed entries with Kod 1 to 5; each DiagSelect is a complete boolean
          /// condition, wrapped in parentheses for Kod 2 to 5 so its OR parts stay grouped when
          /// combined with other conditions.
          /// </summary>
          public static ObservableCollection<ItemOKS_ONMK> GetItems()
          {
              ObservableCollection<ItemOKS_ONMK> items = new ObservableCollection<ItemOKS_ONMK>();
              items.Add(new ItemOKS_ONMK 
              { Kod = 1, Name = "ОКС", Decryption = "I20.0, I21, I22, I24",
   DiagSelect = "CodeOsnDiag in ('I20.0', 'I21', 'I21.0', 'I21.1', 'I21.2', 'I21.3', 'I21.4', 'I21.9',"+ 
                  " 'I22', 'I22.0','I22.1','I22.8','I22.9','I24','I24.0','I24.1','I24.8','I24.9')" });
              // Codes listed in the IN set must match CodeOsnDiag exactly, while the LIKE prefixes
              // at the end also take in any subcode, e.g. 'I65.2' matches through 'I65%'.
              items.Add(new ItemOKS_ONMK
              { Kod = 2, Name = "ОНМК", Decryption = "G45, I60, I61, I62, I63, I64, I65, I66",
              DiagSelect = "(CodeOsnDiag in ('I63', 'I63.0', 'I63.1', 'I63.2', 'I63.3', 'I63.4', 'I63.5', "+
              "'I63.6', 'I63.8', 'I63.9','I64','I60','I60.0','I60.1','I60.2','I60.3','I60.4','I60.5','I60.6','I60.7','I60.8','I60.9',"+
              "'I61','I61.0','I61.1','I61.2','I61.3','I61.4','I61.5','I61.6','I61.8','I61.9','I62'," +
              "'I62.0','I62.1','I62.9','G45','G45.0','G45.1','G45.2','G45.3','G45.4','G45.8','G45.9') or CodeOsnDiag like ('I65%') or CodeOsnDiag like ('I66%'))" });
              // This condition is the union of the Kod 1 and Kod 2 conditions, so any edit to
              // either of those lists must be repeated here.
              items.Add(new ItemOKS_ONMK { Kod = 3, Name = "ОКС и ОНМК",Decryption = "I20.0, I21, I22, I24, G45, I60, I61, I62, I63, I64, I65, I66",
DiagSelect = "(CodeOsnDiag in ('I20.0', 'I21', 'I21.0', 'I21.1', 'I21.2', 'I21.3', 'I21.4', 'I21.9', 'I22', 'I22.0','I22.1','I22.8',"+
"'I22.9','I24','I24.0','I24.1','I24.8','I24.9',"+
"'I63', 'I63.0', 'I63.1', 'I63.2', 'I63.3', 'I63.4', 'I63.5', 'I63.6', 'I63.8', 'I63.9','I64','I60','I60.0','I60.1','I60.2','I60.3','I60.4'," +
                  "'I60.5','I60.6','I60.7','I60.8','I60.9','I61','I61.0','I61.1','I61.2','I61.3','I61.4','I61.5','I61.6','I61.8','I61.9','I62'," +
              "'I62.0','I62.1','I62.9','G45','G45.0','G45.1','G45.2','G45.3','G45.4','G45.8','G45.9') or CodeOsnDiag like ('I65%') or CodeOsnDiag like ('I66%'))" });
              // Prefix matching accepts 'N97' and every code starting with it, and 'Z31.1' and its
              // extensions, but not 'Z31.2'.
              items.Add(new ItemOKS_ONMK { Kod = 4, Name = "ЭКО", Decryption = "N97, Z31.1", DiagSelect = "(CodeOsnDiag like ('N97%') or CodeOsnDiag like ('Z31.1%')) " });
              // Ranges compare codes as strings: 'I12.9' >= 'I10' and < 'I16' so it is kept, and
              // the upper bound 'I16' still admits 'I15.9' because 'I15.9' sorts before 'I16'.
              items.Add(new ItemOKS_ONMK { Kod = 5, Name = "Серд.-сосуд. заб", Decryption = "I10-I15, I20-I25, I42-I52",
              DiagSelect = "((CodeOsnDiag >='I10' and CodeOsnDiag <'I16') or (CodeOsnDiag >='I20' and CodeOsnDiag <'I26') or "+ 
              "(CodeOsnDiag >='I42' and CodeOsnDiag <'I53'))  " });
              return items;
          }
  
      }

}
