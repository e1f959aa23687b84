/*
 * Supplies the content of an ArcGIS Pro backstage "About" tab. On initialization, the tab's view
 * model fills a bindable string with the licensing terms shown to the user. It also exposes the
 * version of the assembly containing this code and an editable tab heading. It offers two
 * commands: one opens the user guide, and the other looks up and runs a separately registered
 * ribbon command that opens the workspace configuration window. Bindable properties store their
 * values through SetProperty, which raises the change notifications the view listens to. Both
 * commands are built on first read and cached, so every binding that reads a command property gets
 * the same instance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

namespace RiMAP.UI.Backstage
{
    /// <summary>
    /// Button type declared next to the tab; its OnClick override has an empty body.
    /// </summary>
    internal class BackstageTabButton : Button
    {
        protected override void OnClick()
        {
        }
    }

    /// <summary>
    /// View model behind the backstage tab; the framework calls InitializeAsync when the tab is set
    /// up and UninitializeAsync when it is torn down.
    /// </summary>
    internal class BackstageTabViewModel : BackstageTab
    {
        /// <summary>
        /// Assigns the terms text synchronously before delegating to the base initialization, so
        /// the text is already in place when the returned task is handed back to the framework.
        /// </summary>
        protected override Task InitializeAsync()
        {
            // Paragraph breaks are \r\n pairs, and indentation is written as runs of spaces and
            // tabs inside the string, so the laid-out look depends on the bound view keeping line
            // breaks and whitespace. Assigning through the property rather than the field raises
            // the change notification the view needs.
            RiMAPTermsAndConditionsText = "BY INSTALLING, COPYING OR OTHERWISE USING ALL OR ANY PART OF THE SOFTWARE YOU AGREE TO BE BOUND BY THE TERMS " +
            "AND CONDITIONS OF THIS LICENSING AGREEMENT. READ CAREFULLY THE TERMS OF THIS LICENSING AGREEMENT BEFORE USING THE SOFTWARE. IF YOU DO NOT " +
            "AGREE, DO NOT USE THE SOFTWARE.\r\n\r\nThis LICENSING AGREEMENT is between WELNENEX Laser Measurement Systems GmbH(hereinafter referred to " +
            "as WELNENEX) and an individual or entity acquiring and/or using a WELNENEX software license(hereinafter referred to as Licensee).\r\n\r\n        " +
"1.         WELNENEX grants herewith the Licensee a limited, personal, non-exclusive, non-transferable and non-sublicensable license to use the software and its " +
"associated documentation, whether in printed, online or electronic form, (hereinafter collectively referred to as Software), under the terms and conditions " +
"set forth herein.\r\n\r\n" +
"        2.         The software terms and conditions of the Fachverband der Elektro- und Elektronikindustrie Österreichs(FEEI Software Terms) are an integral part of this " +
"LICENSING AGREEMENT. If individual provisions of the FEEI Software Terms are directly in conflict with provisions set out herein, the provisions set out herein shall take precedence. The latest " +
"version of the FEEI Software Terms is to be found at FEEI’ website (www.feei.at). The current version of the FEEI Software Terms is available under the following link:\r\n\r\n                  " +
"\t\thttps://www.feei.at/wp-content/uploads/2019/06/feei-softwarebedingungen_2018_ev_uk_korr_formatiert.pdf \r\n\r\n" +
"        3.         WELNENEX reserves the right to update, change, amend, modify, remove or replace the terms of this LICENSING AGREEMENT or any portion thereof, for instance, in case of a release of " +
"an updated version of the Software and will inform the Licensee accordingly. The Licensee shall consent to such amendments before using the updated Software version.\r\n\r\n" +
"        4.         WELNENEX has advised the Licensee and Licensee understands that the Software i.) is designed for enhancing the usability of WELNENEX equipment and, unless otherwise indicated by " +
"WELNENEX, it shall work solely for the processing of data acquired with WELNENEX equipment; ii.) might contain third party libraries/software(such as but not limited to public domain software, code " +
"sequences etc.) which may be subject to additional or alternative terms.\r\n\r\n" +
"        5.         Licensee may copy the Software for the limited purpose of creating a single backup copy.Copyright and proprietary notices must be retained in all copies of the Software verbatim.\r\n\r\n" +
"        6.         Licensee shall not, nor attempt to, itself or by encouraging, permitting, abetting or aiding any third party to do so, alter, translate, decompile, disassemble, reverse engineer or extract the Software’s source code.\r\n\r\n" +
"        7.         Except as otherwise stated herein, Licensee shall not modify, reproduce, copy, distribute or otherwise disseminate all or any part of the Software.Furthermore, Licensee may NOT distribute, modify, publish or bundle the Software for commercial purposes or package it for reselling purposes, without WELNENEX’s prior written consent.\r\n\r\n" +
"        8.         Unless otherwise agreed between the parties, WELNENEX has the right but not the obligation to provide maintenance, updates, enhancements, modifications of the Software and other such additional services.WELNENEX may, during a paid maintenance period, if any, make updates available.Without prejudice to any additional, specific or alternative user policies provided by WELNENEX, all and every such services shall be subject to the terms and conditions of this LICENSING AGREEMENT. \r\n\r\n" +
"        9.         It lies wholly within the responsibility of the Licensee to get informed about and/or to download any updates, enhancements or modified versions of the Software.\r\n        " +
"10.        The Software is protected by copyright laws and international treaties.The Software is licensed, not sold. Nothing in this LICENSING AGREEMENT shall operate to create or transfer an ownership or other interest in WELNENEX’s intellectual and industrial property rights, its confidential information or any other proprietary materials in the possession of the Licensee as a result of this LICENSING AGREEMENT. All rights not expressly granted herein are reserved entirely by WELNENEX.\r\n\r\n" +
"        11.        The Software is provided on an AS IS basis. To the maximum extent permitted by law, ALL EXPRESS OR IMPLIED CONDITIONS, REPRESENTATIONS, CERTIFICATIONS, ASSURANCIES AND WARRANTIES INCLUDING, WITHOUT LIMITATION, ANY IMPLIED WARRANTY OR CONDITION OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE, TITLE OR NON-INFRINGEMENT ARE EXPRESSLY EXCLUDED AND ARE EXPRESSLY DISCLAIMED BY WELNENEX AND ITS SUPPLIERS.Without limiting the generality of the foregoing, WELNENEX does NOT warrant:  \r\n\r\n" +
"       \t\ta.)    that the Software will operate uninterrupted or error free, or in any combination that may be selected for use by the Licensee(e.g. in combination with other software);\r\n    " +
"\t\t" +
"b.)    that the Software will operate uninterrupted or error free in case it is applied to process scan data that is not acquired by WELNENEX hardware;\r\n\t\t" +
"c.)    the correctness of the final data when the Licensee is utilizing corrupt reference data(e.g.coordinates of control points);\r\n    " +
"\t\t" +
"d.)    that any Software errors, defects or inefficiencies will be recovered or corrected;\r\n        " +
"\t   nor does WELNENEX assume any liability for any loss or corruption of data or other damages of whatsoever nature which may occur in such cases.\r\n\r\n" +
"        12.        IN NO EVENT SHALL WELNENEX, ITS AFFILIATES, SUPPLIERS AND/OR THESE PARTIES’ DIRECT OR INDIRECT OFFICERS AND EMPLOYEES, BE HELD LIABLE TO THE LICENSEE " +
"FOR ANY INDIRECT, INCIDENTAL, SPECIAL, CONSEQUENTIAL, PUNITIVE OR EXEMPLARY DAMAGES, INCLUDING WITHOUT LIMITATION LOST PROFITS, OR OTHER LIABILITY OF ANY NATURE, EVEN IF " +
"WELNENEX HAS BEEN ADVISED OF THE POSSIBILITY OF SUCH DAMAGES. In any case, WELNENEX's entire/cumulative liability, if any, and Licensee’s exclusive remedy shall not exceed the price paid for the Software.\r\n\r\n" +
"        13.        The use of the Software lies solely within the responsibility of the Licensee.Without limiting the generality of the foregoing, WELNENEX shall not be liable in case the use or inability to use the Software results in, for instance but not limited to, loss or corruption of data.\r\n\r\n" +
"        14.        The Licensee acknowledges that the Software might fall within the scope of various national (Austrian) and international (EU, UN) export control laws and regulations. \r\n        The Licensee must NOT download or use the Software:\r\n        \ti)         from any country subject to an applicable export control embargo;\r\n\tii)        in case he/she is a citizen or resident of prohibited countries;\r\n        \tiii)       in case he/she/it is on a list of denied persons, or is controlled by someone who is on such list; \r\n        \tiv)        for purposes directly or indirectly related to the proliferation of nuclear, chemical or biological weapons or missiles.\r\n\r\n" +
"        15.        Term/Termination: This LICENSING AGREEMENT shall remain in full force and effect unless terminated.Without prejudice to any other rights, WELNENEX may terminate the LICENSING AGREEMENT in the event that Licensee breaches or fails to comply with any terms and provisions herein.\r\n" +
"        In the event that the Software is made available through third-party digital distribution platforms for applications, this LICENSING AGREEMENT will terminate automatically if the cooperation between WELNENEX and the platform provider is, for whatsoever reason, interrupted, to the exclusion of any and all claims by the Licensee.Without limiting the generality of the foregoing, WELNENEX reserves the right to withdraw the Software from such platform in its discretion. \r\n" +
"        Upon termination: i.) all rights and licenses granted to the Licensee under this LICENSING AGREEMENT shall be reversed and terminated; ii.) Licensee shall have no right thereafter to use the Software or any portion thereof; and iii.) Licensee shall discontinue to use and either destroy or return all copies of the Software to WELNENEX. \r\n\r\n" +
"        16.        Miscellaneous\r\n        " +
      "\t\tI.          The LICENSING AGREEMENT shall be exclusively governed by the laws of Austria without regard to its conflict of law provisions. The United Nations Convention on Contracts for the International Sale of Goods shall not apply.\r\n        " +
      "\t\tII.         All legal and other disputes arising out of or in connection with the LICENSING AGREEMENT, including disputes about its validity and termination, shall be exclusively settled at the court having jurisdiction for such matters in Vienna, Austria.\r\n        " +
      "\t\tIII.        The herein contained provisions are severable and the invalidity, illegality or unenforceability, including their conflict with law of applicable jurisdiction, in whole or in part of any provision(s) herein shall not affect the validity, legality and enforceability of the remaining provisions. If necessary, the provision in question shall be replaced by another provision in the spirit of the LICENSING AGREEMENT.\r\n        " +
      "\t\tIV.         A failure, omission or delay by WELNENEX to enforce strictly a provision of the LICENSING AGREEMENT shall in no event be considered a waiver.";

            // The base task is returned unchanged, so the framework awaits the base initialization
            // as usual.
            return base.InitializeAsync();
        }

        /// <summary>
        /// Backing field for the terms text; it stays null until InitializeAsync has run.
        /// </summary>
        private string _termsandconditions;

        /// <summary>
        /// Bound by the view; the setter goes through SetProperty so the view is notified of the
        /// new text.
        /// </summary>
        public string RiMAPTermsAndConditionsText
        {
            get { return _termsandconditions; }
            set { SetProperty(ref _termsandconditions, value, () => RiMAPTermsAndConditionsText); }
        }

        /// <summary>
        /// Cached command instance; it stays null until OpenUserGuideCmd is first read.
        /// </summary>
        private ICommand _openUserGuideCommand;

        public ICommand OpenUserGuideCmd
        {
            get
            {
                // Lazy creation: the first read builds the RelayCommand, and every later read
                // returns that same object.
                if (_openUserGuideCommand == null)
                {
                    // The can-execute delegate always returns true, so any control bound to this
                    // command stays enabled.
                    _openUserGuideCommand = new RelayCommand(() =>
                    {
                        // Any exception thrown while opening the guide is caught and discarded
                        // here, so it shows no message and does not propagate out of the command.
                        try
                        {
                            OpenUserGuide();
                        }
                        catch
                        {
                            // do nothing
                        }
                    }, () => { return true; });
                }
                return _openUserGuideCommand;
            }
        }
    
        /// <summary>
        /// Cached command instance, built lazily in the same way as OpenUserGuideCmd.
        /// </summary>
        private ICommand _configureWorkspaceCmd;
        public ICommand ConfigureWorkspaceCmd
        {
            get
            {
                if (_configureWorkspaceCmd == null)
                {
                    // The action fetches a command by its registered id and executes it with a
                    // null parameter; thanks to the null-conditional call, nothing runs if
                    // GetICommand returns null.
                    _configureWorkspaceCmd = new RelayCommand(() =>
                    {
                        // Runs the ribbon's Configure Workspace button, which opens the window.
                        UtilitiesLibrary.GetICommand("RiMAP_UI_WorkspaceControls_ShowWorkspaceConfigProWindowBase")?.Execute(null);
                    }, () => { return true; });
                }
                return _configureWorkspaceCmd;
            }
        }

        /// <summary>
        /// Delegates to the shared utility; any exception it raises is swallowed by the wrapper in
        /// OpenUserGuideCmd.
        /// </summary>
        private void OpenUserGuide()
        {
            UtilitiesLibrary.ShowUserGuide();
        }

        /// <summary>
        /// Adds no teardown of its own and only forwards to the base implementation.
        /// </summary>
        protected override Task UninitializeAsync()
        {
            return base.UninitializeAsync();
        }



        /// <summary>
        /// Builds a new Visual Basic AssemblyInfo helper on every read, wrapping the assembly that
        /// contains this code, and returns its Version as the four-part major.minor.build.revision
        /// string.
        /// </summary>
        public string CurrentAssemblyVersion
        {
            get { return new Microsoft.VisualBasic.ApplicationServices.AssemblyInfo(System.Reflection.Assembly.GetExecutingAssembly()).Version.ToString(); }
        }

        /// <summary>
        /// Heading text for the tab; it starts with the field initializer's value, and a new value
        /// raises a change notification through SetProperty.
        /// </summary>
        public string TabHeading
        {
            get { return _tabHeading; }
            set { SetProperty(ref _tabHeading, value, () => TabHeading); }        
        }

        /// <summary>
        /// Default heading, assigned by the field initializer before any constructor code runs.
        /// </summary>
        private string _tabHeading = "About RiMAP";
    }
}
