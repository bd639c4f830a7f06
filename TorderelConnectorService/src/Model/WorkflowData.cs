/*
 * Holds the bindable state of one signing workflow while it is prepared: chosen documents and
 * attachments, addressees, filename, settings and an addressee filter. Changes to either document
 * collection are forwarded as PropertyChanged for that collection's property. Several derived
 * values, such as client description, domain name and client-address support, read only the first
 * selected document. NotifyAllPropertiesChanged and the AddresseeFilter setter raise a change with
 * an empty name, which INotifyPropertyChanged listeners treat as every property having changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DE.Zalritec.Torderel.TorderelLib.Api;
using DE.Zalritec.Torderel.TorderelLib.Model;
using DE.Zalritec.Torderel.TorderelLib.Models;
using PdfLib.data;
using com.lorretix.apiv2.Models.DocumentFolder;
using UIBase;

namespace TorderelConnectorService.Model;

public class WorkflowData : INotifyPropertyChanged
{
    public ObservableCollection<DocumentInfoViewModel> SelectedDocuments { get; } = new();
    public ObservableCollection<DocumentInfoViewModel> SelectedAttachments { get; } = new();

    // Mapping document names to lists of their addressees which are initially selected once they are used
    private readonly Dictionary<string, List<AddresseeModel>> _addresseesByDoc = new();

    // Reference counter to keep track of the number of document usages for each addressee
    private readonly Dictionary<string, int> _addresseeRefCount = new();

    /// <summary>
    /// Counts distinct ClientIds among the selected documents; for example, documents for clients
    /// A, A and B give two ids, so this is true, while zero or one document gives false.
    /// </summary>
    public bool MultipleClientsSelected => SelectedDocuments.Select(doc => doc.DocumentInfo.ClientId).Distinct().Count() > 1;

    public string UserMailAddress { get; set; }

    private RangeObservableCollection<AddresseeModel> addressees = new();

    public RangeObservableCollection<AddresseeModel> Addressees => addressees;

    private string selectedFilename = "Testname";

    public string SelectedFilename
    {
        get => selectedFilename;
        set
        {
            if (selectedFilename != value)
            {
                selectedFilename = value;
            }
            // Raised even when the value did not change, so bindings refresh on every assignment.
            OnPropertyChanged();

        }
    }

    /// <summary>
    /// With no selected documents this is null, otherwise it is the first document's description.
    /// </summary>
    public string ClientDescription => SelectedDocuments.Count == 0 ? null : SelectedDocuments[0].ClientDescription;

    /// <summary>
    /// A lazy filter, evaluated again on each enumeration, so it always reflects the current
    /// Selected flags.
    /// </summary>
    public IEnumerable<AddresseeModel> SelectedAddressees => Addressees == null ? new List<AddresseeModel>() : Addressees.Where(item => item.Selected);

    public WorkflowData(string userMailAddress)
    {
        UserMailAddress = userMailAddress;
        // Forwards item additions, removals and clears as a PropertyChanged for the collection
        // property itself.
        SelectedDocuments.CollectionChanged += SelectedDocumentsChanged;
        SelectedAttachments.CollectionChanged += SelectedAttachmentsChanged;
    }

    private void SelectedDocumentsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(SelectedDocuments));
    }

    private void SelectedAttachmentsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(SelectedAttachments));
    }

    public void NotifyAllPropertiesChanged()
    {
        OnPropertyChanged("");
    }

    /// <summary>
    /// Merges placeholder keys from all selected documents without duplicates. When any exist, an
    /// empty entry is added and the list is sorted; keys Sig and Date give "", Date, Sig, so the
    /// empty string stays first as a blank choice.
    /// </summary>
    public List<string> PlaceholderNames
    {
        get
        {
            List<string> names = new List<string>();
            if (SelectedDocuments == null) return names;
            foreach (var doc in SelectedDocuments)
            {
                if (doc.Placeholders != null)
                {
                    foreach (KeyValuePair<string, List<TextPosition>> placeholder in doc.Placeholders)
                    {
                        if (!names.Contains(placeholder.Key)) names.Add(placeholder.Key);
                    }
                }
            }
            if (names.Count > 0) names.Insert(0, "");
            names.Sort();
            return names;
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void UnselectAll()
    {
        // Only Selected flags change here, not the Addressees collection, so enumerating the lazy
        // SelectedAddressees filter while clearing them does not disturb it.
        foreach (var addressee in SelectedAddressees)
        {
            addressee.Selected = false;
        }

        // Clear raises a Reset CollectionChanged, which the handlers turn into PropertyChanged for
        // each collection.
        SelectedDocuments.Clear();
        SelectedAttachments.Clear();
    }

    private WorkflowSettings workflowSettings = new WorkflowSettings();

    public WorkflowSettings WorkflowSettings
    {
        get => workflowSettings;
        set
        {
            workflowSettings = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Reads the flag from the first selected document only; false when nothing is selected.
    /// </summary>
    public bool IsClientAddressesSupported => SelectedDocuments.Count == 0 ? false : SelectedDocuments[0].DocumentInfo.IsClientAddressesSupported;

    public string DomainName => SelectedDocuments.Count == 0 ? null : SelectedDocuments[0].DocumentInfo.DomainName;

    private string addresseeFilter;

    public string AddresseeFilter
    {
        get => addresseeFilter;
        set
        {
            addresseeFilter = value;
            OnPropertyChanged();
            // Follows the named notification with an empty-name one, so listeners re-read every
            // property of this object.
            OnPropertyChanged("");
        }
    }
}
