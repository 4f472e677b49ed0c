/*
 * Drives a single page that searches, pages through and edits records in the collect.inf database
 * through an AdlibConnection at the configured URL. On the first request Page_Load puts that
 * connection and an empty search statement into session state. Every later handler reads both back
 * from Session, so they depend on that first load having run in the same session. Search builds a
 * field query, stores it and fetches the first page, and Next and Previous rerun the stored query
 * from a shifted start offset. LoadResults turns each hit into a ResultsRow bound to the repeater,
 * while Select, CreateNew, SaveRecord, CreateRecord and DeleteRecord fill the details box and act
 * on it, carrying the open record's priref between postbacks in a hidden field.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Adlib.Data;
using System.Text;
using System.Xml;

namespace WebAppAdlibData
{
    public class _default : System.Web.UI.Page
    {
        private const string url = "http://test2.collections.example/api/wwwopac.ashx";
        /// <summary>
        /// Page size: each query asks for at most this many records, and the same value divides the
        /// hit count into pages and scales the start offset in Next and Previous.
        /// </summary>
        private const int limit = 10;
        private const string database = "collect.inf";

        //database access
        private Adlib.Data.AdlibConnection conn;

        protected System.Web.UI.HtmlControls.HtmlForm form1;                               //html form
        protected System.Web.UI.HtmlControls.HtmlGenericControl message;                   //message label
        protected System.Web.UI.HtmlControls.HtmlGenericControl searchBox;                 //box containing search form & controls
        protected System.Web.UI.HtmlControls.HtmlInputText txtSearchTitle;                 //title search box
        protected System.Web.UI.HtmlControls.HtmlInputText txtSearchObjNum;                //objnum search box
        protected System.Web.UI.HtmlControls.HtmlInputText txtSearchObjCat;                //objcat search box
        protected System.Web.UI.HtmlControls.HtmlInputSubmit btSearch;                     //search button
        protected System.Web.UI.HtmlControls.HtmlInputButton btClear;                      //clear button 
        protected System.Web.UI.HtmlControls.HtmlInputButton btCreateNew;                  //create new button
        protected System.Web.UI.HtmlControls.HtmlGenericControl resultsBox;                //box containing results set & controls
        protected System.Web.UI.HtmlControls.HtmlGenericControl totalRecords;              //total results displayed in the way: "2 of 100 records were found"
        protected System.Web.UI.HtmlControls.HtmlInputButton btPrevious;                   //previous 10 records button
        protected System.Web.UI.HtmlControls.HtmlGenericControl currPage;                  //currpage of the results set
        protected System.Web.UI.HtmlControls.HtmlGenericControl totalPages;                //total pages of the results set
        protected System.Web.UI.HtmlControls.HtmlInputButton btNext;                       //next 10 button
        protected System.Web.UI.WebControls.Repeater rptResults;
        protected System.Web.UI.HtmlControls.HtmlGenericControl detailsBox;                //box containing detailed form and controls
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdPriref;                     //hidden field with currently opened priref (Create New will put here 0)
        protected System.Web.UI.HtmlControls.HtmlInputText txtDetailTitle;                 //title textbox
        protected System.Web.UI.HtmlControls.HtmlInputText txtDetailObjNum;                //objnum textbox
        protected System.Web.UI.HtmlControls.HtmlInputText txtDetailObjCat;                //objcat textbox
        protected System.Web.UI.HtmlControls.HtmlInputSubmit btDeleteRecord;               //delete button
        protected System.Web.UI.HtmlControls.HtmlInputButton btSaveRecord;                 //save button
        protected System.Web.UI.HtmlControls.HtmlInputButton btCreateRecord;               //create button

        /// <summary>
        /// On the first request a new connection and an empty query are stored in session. On each
        /// postback only the message is cleared, before any event handler runs, so a message set by
        /// a handler lasts for just that one response.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                Session["currSearchStat"] = "";
                Session["conn"] = new AdlibConnection(url);
            }
            else {
                message.InnerText = "";
            }
        }

        /// <summary>
        /// Hides the results, the details and all three record buttons, and empties the search
        /// boxes. The query stored in session is left as it was.
        /// </summary>
        protected void Clear(object sender, EventArgs e)
        {
            //Empty search boxes and results
            resultsBox.Visible = false;
            detailsBox.Visible = false;
            btDeleteRecord.Visible = false;
            btSaveRecord.Visible = false;
            btCreateRecord.Visible = false;
            txtSearchTitle.Value = txtSearchObjNum.Value = txtSearchObjCat.Value = string.Empty;
        }
        /// <summary>
        /// Combines the filled search boxes into one query, stores it in session and loads the
        /// first page of hits.
        /// </summary>
        protected void Search(object sender, EventArgs e)
        {

            StringBuilder currSearchStat = new StringBuilder();
            AdlibRecordSet recordSet;

            //Get cirteria from boxes
            if (txtSearchTitle.Value != "")
                currSearchStat.Append("title='" + txtSearchTitle.Value.Replace("'", "''") + "' AND ");
            // Each non-empty box adds a clause ending in " AND ", with single quotes doubled
            // inside the value. For example, a title of O'Neil with the other boxes empty gives
            // title='O''Neil' AND.
            if (txtSearchObjNum.Value != "")
                currSearchStat.Append("object_number='" + txtSearchObjNum.Value.Replace("'", "''") + "' AND ");
            if (txtSearchObjCat.Value != "")
                currSearchStat.Append("object_category='" + txtSearchObjCat.Value.Replace("'", "''") + "' AND ");


            if (currSearchStat.ToString().Length > 0)
            {
                // The trailing " ALL" closes the final AND, so the single-box example above
                // becomes title='O''Neil' AND  ALL.
                currSearchStat.Append(" ALL");
                Session["currSearchStat"] = currSearchStat.ToString(); //Keep this persistent to ease paging through results
                recordSet = null;

                recordSet = new AdlibRecordSet((AdlibConnection)Session["conn"], database);
                recordSet.XmlType = Adlib.Data.XmlType.Extended;
                recordSet.Limit = limit; //return limit records
                // Runs the statement read back from session, which is the same string that Next
                // and Previous reuse.
                recordSet.Search(Session["currSearchStat"].ToString());
                LoadResults(recordSet);
                // The page label is set after LoadResults, so a new search always restarts at page
                // 1, even when it finds no hits.
                currPage.InnerText = "1";
            }
            else
                ShowMessage("No criteria introduced.");
        }

        /// <summary>
        /// Renders one page of results and disposes the record set in both branches, so callers
        /// must not use it afterwards. When there are zero hits, the repeater and the page labels
        /// keep their previous contents and only the results box is hidden.
        /// </summary>
        protected void LoadResults(AdlibRecordSet recordSet)
        {
            //Check hits 
            if (recordSet.Hits == 0)
            {
                resultsBox.Visible = false;
                ShowMessage("No results were found.");
            }
            else
            {
                resultsBox.Visible = true;
                ArrayList searchResults = new ArrayList();

                //Loop through result set & load results table (each row is of the ResultsRow class)
                foreach (XmlNode Node in recordSet.SelectNodes("adlibXML/recordList/record"))
                {
                    // The priref attribute is read without a null check. object_number and the
                    // nested title value fall back to empty strings when their nodes are absent.
                    string priref = Node.Attributes["priref"].Value;
                    string objNum = Node.SelectSingleNode("object_number") != null ? Node.SelectSingleNode("object_number").InnerText : string.Empty;
                    string title = Node.SelectSingleNode("Title/title/value") != null? Node.SelectSingleNode("Title/title/value").InnerText : string.Empty;
                    searchResults.Add(new ResultsRow(priref, objNum, title));
                }

                //Bind the load to the repeater
                rptResults.DataSource = searchResults;
                rptResults.DataBind();

                //Update page info
                totalRecords.InnerText = recordSet.Hits.ToString();
                // Total pages rounds up. For example, 23 hits with a limit of 10 gives 23 / 10.0 =
                // 2.3, which is shown as 3.
                totalPages.InnerText = Math.Ceiling(recordSet.Hits / (double)limit).ToString();
            }
            recordSet.Dispose();
        }

        /// <summary>
        /// Paging state lives only in the rendered currPage and totalPages text, which are compared
        /// as strings. The page advances only while the two differ.
        /// </summary>
        protected void Next(object sender, EventArgs e)
        {
            if (totalPages.InnerText != currPage.InnerText)
            {
                currPage.InnerText = (Convert.ToInt32(currPage.InnerText) + 1).ToString();
                AdlibRecordSet recordSet = new AdlibRecordSet((AdlibConnection)Session["conn"], database);
                recordSet.XmlType = Adlib.Data.XmlType.Extended;
                recordSet.Limit = limit;
                // The start offset is 1-based. Moving to page 3 gives (3 - 1) * 10 + 1 = 21, so
                // records 21 to 30 are requested.
                recordSet.StartFrom = (Convert.ToInt32(currPage.InnerText) - 1) * limit + 1;
                recordSet.Search(Session["currSearchStat"].ToString());
                LoadResults(recordSet);
            }
        }

        /// <summary>
        /// Stops at page 1 by comparing the label text to "1". Otherwise it steps back one page and
        /// reloads with the same offset formula, so page 2 starts at record 11.
        /// </summary>
        protected void Previous(object sender, EventArgs e)
        {
            if (currPage.InnerText != "1")
            {
                currPage.InnerText = (Convert.ToInt32(currPage.InnerText) - 1).ToString();
                AdlibRecordSet recordSet = new AdlibRecordSet((AdlibConnection)Session["conn"], database);
                recordSet.XmlType = Adlib.Data.XmlType.Extended;
                recordSet.Limit = limit;
                recordSet.StartFrom = (Convert.ToInt32(currPage.InnerText) - 1) * limit + 1;
                recordSet.Search(Session["currSearchStat"].ToString());
                LoadResults(recordSet);
            }
        }

        /// <summary>
        /// The sender is a repeater link whose alt attribute holds the priref. That record is
        /// fetched in full and its three fields are copied into the detail boxes.
        /// </summary>
        protected void Select(object sender, EventArgs e)
        {
            HtmlAnchor link = (HtmlAnchor)sender;
            int currPriref = Convert.ToInt32(link.Attributes["alt"]);
            AdlibRecord record = null;
            record = new AdlibRecord((AdlibConnection)Session["conn"], database);
            record.XmlType = Adlib.Data.XmlType.Extended;
            record.Search(currPriref);

            detailsBox.Visible = true;
            btSaveRecord.Visible = true;
            btDeleteRecord.Visible = true;
            // An existing record gets Save and Delete but not Create.
            btCreateRecord.Visible = false;
            // The hidden field keeps this priref so that SaveRecord and DeleteRecord know on a
            // later postback which record to act on.
            hdPriref.Value = currPriref.ToString();

            //fill boxes with data
            txtDetailTitle.Value = record["title"].ToString();
            txtDetailObjNum.Value = record["object_number"].ToString();
            txtDetailObjCat.Value = record["object_category"].ToString();

        }

        /// <summary>
        /// Shows the details box with the three text boxes emptied and only the create button
        /// visible, hiding Save and Delete.
        /// </summary>
        protected void CreateNew(object sender, EventArgs e)
        {
            detailsBox.Visible = true;
            btSaveRecord.Visible = false;
            btDeleteRecord.Visible = false;
            btCreateRecord.Visible = true;
            txtDetailTitle.Value = txtDetailObjNum.Value = txtDetailObjCat.Value = string.Empty;
        }

        /// <summary>
        /// Deletes the record whose priref is in the hidden field. Any exception is shown as the
        /// message instead of propagating.
        /// </summary>
        protected void DeleteRecord(object sender, EventArgs e)
        {
            int currPriref = Convert.ToInt32(hdPriref.Value);
            AdlibRecord record = null;
            try
            {
                record = new AdlibRecord((AdlibConnection)Session["conn"], database);
                record.Priref = currPriref;
                record.Delete();
            }
            catch (Exception ex)
            { ShowMessage(ex.Message); }

            // The record stays null only if its constructor threw. Success is judged by Hits being
            // exactly 1, and then every panel and button is hidden, leaving only the search box.
            if (record != null && record.Hits == 1)
            {
                resultsBox.Visible = detailsBox.Visible = btCreateRecord.Visible = btSaveRecord.Visible = btDeleteRecord.Visible = false;
                ShowMessage("Record deleted sucessfully");
            }
        }

        /// <summary>
        /// Checks the form first, so a failed check returns before any database call. It then loads
        /// the open record by priref, overwrites its three fields from the detail boxes and updates
        /// it.
        /// </summary>
        protected void SaveRecord(object sender, EventArgs e)
        {

            if (!ValidRecord())
                return;

            int currPriref = Convert.ToInt32(hdPriref.Value);
            AdlibRecord record = null;
            try
            {
                record = new AdlibRecord((AdlibConnection)Session["conn"], database);
                record.Search(currPriref);
                record["title"] = txtDetailTitle.Value;
                record["object_number"] = txtDetailObjNum.Value;
                record["object_category"] = txtDetailObjCat.Value;
                record.Update();
                
            }
            catch (Exception ex)
            { ShowMessage(ex.Message); }

            // The success message and the hiding of the details box depend on Hits equalling 1
            // after the update. After an exception, the exception's message stays shown instead.
            if (record != null && record.Hits == 1)
            {
                ShowMessage("Record saved sucessfully");
                detailsBox.Visible = btCreateRecord.Visible = btCreateRecord.Visible = btSaveRecord.Visible = btDeleteRecord.Visible = false;
            }
        }

        /// <summary>
        /// Builds a new record from the detail boxes with a priref of "0" and inserts it, using the
        /// same check-first order and error handling as SaveRecord.
        /// </summary>
        protected void CreateRecord(object sender, EventArgs e)
        {
            if (!ValidRecord())
                return;

            AdlibRecord record = null;
            try
            {
                record = new AdlibRecord((AdlibConnection)Session["conn"], database);
                record["priref"] = "0";
                record["title"] = txtDetailTitle.Value;
                record["object_number"] = txtDetailObjNum.Value;
                record["object_category"] = txtDetailObjCat.Value;
                record.Insert();
            }
            catch (Exception ex)
            { ShowMessage(ex.Message); }

            // Uses the same success test as saving: the message appears and the panels are hidden
            // only when Hits equals 1.
            if (record != null && record.Hits == 1)
            {
                ShowMessage("Record saved sucessfully");
                detailsBox.Visible = btCreateRecord.Visible = btCreateRecord.Visible = btSaveRecord.Visible = btDeleteRecord.Visible = false;
            }
        }

        /// <summary>
        /// Returns false and shows a message only when the title box is null or empty. The
        /// condition tests txtDetailTitle in all three places, so a record with a title but an
        /// empty object number still passes.
        /// </summary>
        protected bool ValidRecord()
        {
            bool valid = true;
            if (string.IsNullOrEmpty(txtDetailTitle.Value) && string.IsNullOrEmpty(txtDetailTitle.Value) && string.IsNullOrEmpty(txtDetailTitle.Value))
            {
                ShowMessage("There are empty mandatory fields");
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// The single place that writes the message label. A later call in the same request
        /// replaces any earlier text.
        /// </summary>
        protected void ShowMessage(string msg)
        {
            message.InnerText = msg;
        }
    }

    /// <summary>
    /// Read-only holder for one search hit, whose values are fixed at construction. The repeater
    /// binds to it through the Priref, ObjNum and Title properties, and a missing number or title
    /// arrives here as an empty string.
    /// </summary>
    public class ResultsRow
    {
        private string priref;
        private string objNum;
        private string title;

        public ResultsRow(string priref, string objNum, string title)
        {
            this.priref = priref;
            this.objNum = objNum;
            this.title = title;
        }

        public string Priref
        {
            get
            {
                return priref;
            }
        }

        public string ObjNum
        {
            get
            {
                return objNum;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
        }
    }
}
