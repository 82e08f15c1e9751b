/*
 * Holds one expertise record mapped to the Expertises table through column attributes, and derives
 * money amounts from the linked Event scaled by the Sanction's multipliers. Sanction and Diags are
 * lookups in ActsDb.Current by the stored SanctionId and DopDiag keys. Setting Sanction or UseFine
 * raises PropertyChanged for the dependent amounts so bound views refresh. The amount getters read
 * Event and Sanction, so both must be available first.
 */
using System;
using System.ComponentModel;
using DbFramework;

namespace ActsExpertise
{
    [Table("Expertises")]
    public class Expertise : INotifyPropertyChanged
    {
        private Boolean _UseFine;

        [Column("Id", true)]
        public Int32 Id { get; set; }

        [Column("SanctionId", false)]
        public Int32 SanctionId { get; set; }
        public Sanction Sanction { 
            get {
                return ActsDb.Current.Sanctions[SanctionId];
            }
            set {
                // A null sanction is ignored: SanctionId keeps its value and no notification is
                // raised.
                if (value != null)
                {
                    SanctionId = value.Id;
                    OnPropertyChanged("nfp_tp");
                    OnPropertyChanged("nfp_ffoms");
                    OnPropertyChanged("nfp_tfoms");
                    OnPropertyChanged("fine");
                }
            }
        }

        [Column("ActId", false)]
        public Int32 ActId { get; set; }

        [Navigation("ActId", "Id")]
        public Act Act { get; set; }

        [Column("UseFine", false)]
        public Boolean UseFine {
			get { return _UseFine; }
			set { 
				_UseFine = value;
				// Only fine reads UseFine, so only it is re-announced.
				OnPropertyChanged("fine");
			}
		}

        [Column("ForeignId", false)]
        public Int32 ForeignId { get; set; }

        [Column("ViolationComment", false)]
        public String ViolationComment { get; set; }

        [Column("CodeOsnDiag", false)]
        public String CodeOsnDiag { get; set; }

        [Column("OsnDiag", false)]
        public String OsnDiag { get; set; }

        [Column("DopDiag", false)]
        public String DopDiag { get; set; }
        public Diags Diags {
            get { return ActsDb.Current.Diags[DopDiag]; }
            set { DopDiag = value.Code; }
        }

        [Column("Doctor", false)]
        public String Doctor { get; set; }

        public Event Event { get; set; }

        [Column("nfptp", false)]
        public Decimal nfptp { get; set; }
        public Decimal nfp_tp { 
			get {
				// With no act (ActId 0) the stored value is reset to -1, so the amount is always
				// computed.
				if(ActId == 0)
				{
					nfptp = -1;
				}
				// A negative nfptp means no manual amount: fp_tp 1000 with multiplier 0.35 gives
				// 350.00, rounded to two places.
				return nfptp < 0 ? Math.Round(Event.fp_tp * Sanction.nfpMultiplier, 2) : nfptp;
			}
			set { nfptp = value; }
		}
        public Decimal nfp_fin {
			get { return Math.Round(Event.fp_fin * Sanction.nfpMultiplier, 2); }
		}
        public Decimal nfp_ffoms {
			get { return Math.Round(Event.fp_ffoms * Sanction.nfpMultiplier, 2); }
		}
        public Decimal nfp_tfoms {
			get { return Math.Round(Event.fp_tfoms * Sanction.nfpMultiplier, 2); }
		}
        public Decimal fine { 
			get {
				// With UseFine false this is 0; otherwise FineMultiplier 2.5 gives 250.
				return !UseFine ? 0 : 100 * Sanction.FineMultiplier;
			}
		}
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
