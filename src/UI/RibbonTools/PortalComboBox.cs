/*
 * Lists the portals the user is signed on to in a ribbon combo box and tracks which one is chosen.
 * A rebuild remembers the current or saved portal URL, clears the items, refills them on a
 * QueuedTask and then reselects that URL. Choosing a non-empty item activates the active_state_dm
 * state and sets MainModule.SelectedPortal, while a null or empty choice deactivates that state.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace RiMAP.UI.RibbonTools;
internal class PortalComboBox : ComboBox
{
    private bool _isInitialized;
    private string _wantedPortal;
    private log4net.ILog log = MainModule.Log;
    public PortalComboBox()
    {
        // Registers this instance on MainModule so the Refresh button can rebuild its list.
        MainModule.PortalChosenComboBox = this;
        UpdateCombo();

        if (Properties.Settings.Default.RiMAP_Portal_Url is not null && !string.IsNullOrEmpty(
                Properties.Settings.Default.RiMAP_Portal_Url))
        {
            // Usually finds no match yet, so SelectItem stores null as the wanted portal, which
            // the next line overwrites.
            SelectItem(ItemCollection.OfType<ComboBoxItem>().FirstOrDefault(i => i.Text == Properties.Settings.Default.RiMAP_Portal_Url));
            // The list is still filling, so the saved portal is selected once it is listed.
            _wantedPortal = Properties.Settings.Default.RiMAP_Portal_Url;
        }
    }

    /// <summary>
    /// Accepts either a URL string or a ComboBoxItem and keeps its text as the wanted portal, so a
    /// later fill reselects it.
    /// </summary>
    internal void SelectItem(object comboitem)
    {
        _wantedPortal = comboitem as string ?? (comboitem as ComboBoxItem)?.Text;
        SelectedItem = comboitem;
    }

    internal async void PopulatePortalList()
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        await QueuedTask.Run(() =>
        {
            // Only signed-on portals are listed, and a URL already present is skipped, so repeated
            // fills add no duplicates.
            foreach (var portal in ArcGISPortalManager.Current.GetPortals())
            {
                if (portal.IsSignedOn())
                {
                    if (!ItemCollection.OfType<ComboBoxItem>().Any(i => i.Text == portal.PortalUri.ToString()))
                    {
                        Add(new ComboBoxItem(portal.PortalUri.ToString()));
                    }
                }
            }
        });
        var wanted = ItemCollection.OfType<ComboBoxItem>().FirstOrDefault(i => i.Text == _wantedPortal);
        // Falls back to the first item, or to null when no signed-on portal exists.
        SelectedItem = wanted ?? ItemCollection.FirstOrDefault();
        stopwatch.Stop();
        var elapsed = stopwatch.Elapsed;
        log.Debug("On Ribbon POPULATEPORTALLIST took: " + elapsed.TotalMilliseconds.ToString());
    }

    internal void UpdateCombo()
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        // Saves the current choice before Clear drops it, so the fill can reselect it if that
        // portal is still signed on.
        _wantedPortal = (SelectedItem as ComboBoxItem)?.Text ?? SelectedItem as string;
        Clear();

        // Not awaited: it returns at its first await, so the lines below run on a list that may
        // still be empty.
        PopulatePortalList();

        _isInitialized = true;

        Enabled = true;
        SelectedItem = ItemCollection.FirstOrDefault();
        stopwatch.Stop();
        var elapsed = stopwatch.Elapsed;
        log.Debug("On Ribbon UPDATECOMBO took: " + elapsed.TotalMilliseconds.ToString());

    }

    protected override void OnSelectionChange(ComboBoxItem item)
    {
        // too early to do anything
        if (item == null)
        {
            FrameworkApplication.State.Deactivate("active_state_dm");
            return;
        }
        else
        {
            if (string.IsNullOrEmpty(item.Text))
            {
                FrameworkApplication.State.Deactivate("active_state_dm");
                return;
            }
        }

        FrameworkApplication.State.Activate("active_state_dm");
        var portalurl = new Uri(item.Text);
        MainModule.SelectedPortal = ArcGISPortalManager.Current.GetPortal(portalurl);
    }


    protected override void OnDropDownOpened()
    {
        UpdateCombo();
    }
}
