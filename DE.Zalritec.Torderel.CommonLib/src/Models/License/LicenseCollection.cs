/*
 * Holds the license state for a fixed set of features and raises PropertyChanged whenever one of
 * them, or the load result flag, is replaced. Assigning a list to Licenses does not keep the list:
 * the setter looks up each known feature by its id and assigns the match to the corresponding
 * property, so one assignment fires seven change notifications. Features absent from the list get
 * a fresh entry carrying only the id, so after any assignment none of the feature properties is
 * null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DE.Zalritec.Torderel.CommonLib.Models.License {
   
    public class LicenseCollection : INotifyPropertyChanged {
        /// <summary>
        /// Feeds an empty list through the Licenses setter so every feature starts as an unlicensed
        /// entry rather than null.
        /// </summary>
        public LicenseCollection() {
            Licenses = new List<LicenseInformation>();
        }
        /// <summary>
        /// Write-only: the list is discarded once its entries are distributed, and a null list
        /// makes the Where call throw.
        /// </summary>
        public List<LicenseInformation> Licenses {
            set {
          
                LicenseInformation standardLicense(String featureId)
                {
                    // If several entries share a feature id, the first one wins and the others are
                    // ignored.
                    LicenseInformation result = value.Where(lic => lic.FeatureId == featureId).FirstOrDefault();
                    if (result == null)
                    {
                        // IsLicensed and IsDemo default to false and the dates to null, so a
                        // missing feature reads as unlicensed.
                        result = new LicenseInformation() { FeatureId = featureId };
                    }
                    return result;
                }

                this.Placeholder = standardLicense("FPS-TORDEREL-CONN-PLACEHOLDER");
                this.ExtendedWfInformation = standardLicense("FPS-TORDEREL-CONN-EXTENDED-WF-INFORMATION");
                this.Relations = standardLicense("FPS-TORDEREL-CONN-RELATIONS");
                this.Reminder = standardLicense("FPS-TORDEREL-CONN-REMINDER");
                this.TorderelConnector  = standardLicense("FPS-TORDEREL-CONN-APPLICATION");
                this.AgentService = standardLicense("FPS-TORDEREL-CONN-AGENT-SERVICE");
                this.Law = standardLicense("FPS-TORDEREL-CONN-LAWYER");
            }
        }

        private LicenseInformation placeholder;
        private LicenseInformation extendedWfInformation;
        private LicenseInformation relations;
        private LicenseInformation law;
        private LicenseInformation reminder;
        private LicenseInformation torderelConnector;
        private LicenseInformation agentService;
        private Boolean loadingSuccesful;

        public LicenseInformation Placeholder {
            get => placeholder; set {
                placeholder = value;
                OnPropertyChanged();
            }
        }
        public LicenseInformation ExtendedWfInformation {
            get => extendedWfInformation; set {
                extendedWfInformation = value;
                OnPropertyChanged();
            }
        }
        public LicenseInformation Relations {
            get => relations; set {
                relations = value;
                OnPropertyChanged();
            }
        }
        public LicenseInformation Law {
            get => law; set {
                law = value;
                OnPropertyChanged();
            }
        }
        public LicenseInformation Reminder {
            get => reminder; set {
                reminder = value;
                OnPropertyChanged();
            }
        }
        public LicenseInformation TorderelConnector {
            get => torderelConnector; set {
                torderelConnector = value;
                OnPropertyChanged();
            }
        }
        public LicenseInformation AgentService {
            get => agentService; set {
                agentService = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not touched by the Licenses setter; whoever loads the licenses sets it separately.
        /// </summary>
        public bool LoadingSuccessful { 
            get => loadingSuccesful; set {
                this.loadingSuccesful = value;
                this.OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    /// <summary>
    /// No change notification here: replacing a whole entry on the collection raises an event, but
    /// changing a field of an entry does not.
    /// </summary>
    public class LicenseInformation {
        public String FeatureId { get; set; }
        public Boolean IsLicensed { get; set; }
        public Boolean IsDemo { get; set; }
       
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public string DemoUrl { get; set; }
    }
}
