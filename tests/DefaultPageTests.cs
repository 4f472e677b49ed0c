/*
 * Runs the site's page through its search, create, open, save, delete, clear and paging flows over
 * HTTP, and checks the HTML that comes back. The Site fixture starts the site once for the whole
 * class. xUnit builds a new instance for each test, so each test gets a new Browser with its own
 * cookies, and InitializeAsync loads the page before the test runs. Helpers press buttons with
 * field values, then read results back out of the HTML with regular expressions. Each test gives
 * its records their own object numbers and category, so its searches don't match records left by
 * the other tests on the same running site.
 */
using System.Text.RegularExpressions;

namespace WebAppAdlibData.Tests
{
    public class DefaultPageTests : IClassFixture<Site>, IAsyncLifetime
    {
        private readonly Browser browser = new Browser();

        public Task InitializeAsync() => browser.Open();

        public Task DisposeAsync() => Task.CompletedTask;

        /// <summary>
        /// Gets the inner text of the element with this id, up to its first tag. A missing element
        /// gives an empty string, because a failed match's group value is empty.
        /// </summary>
        private string Text(string id) => Regex.Match(browser.Html, "id=\"" + id + "\">([^<]*)<").Groups[1].Value;

        /// <summary>
        /// Gets the value attribute of the input with this name. It only matches when name comes
        /// before value in the tag, and it gives an empty string otherwise.
        /// </summary>
        private string Value(string name) => Regex.Match(browser.Html, "name=\"" + name + "\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;

        //each result row: its link's target, object number and title
        private MatchCollection Rows() => Regex.Matches(browser.Html, "__doPostBack\\(&#39;(rptResults[^&]*)&#39;,&#39;&#39;\\)\">([^<]*)</a> ([^<]*)</p>");

        private string[] ObjNums() => Rows().Select(r => r.Groups[2].Value).ToArray();

        /// <summary>
        /// Presses btCreateNew first to bring up the detail form. It then posts btCreateRecord with
        /// the three detail fields filled in.
        /// </summary>
        private async Task Create(string title, string objNum, string objCat)
        {
            await browser.Post("btCreateNew");
            await browser.Post("btCreateRecord", ("txtDetailTitle", title), ("txtDetailObjNum", objNum), ("txtDetailObjCat", objCat));
        }

        /// <summary>
        /// Posts every criterion, empty when not given. Browser.Post resends each text input's
        /// current value, so the previous search's criteria would otherwise still apply.
        /// </summary>
        private Task Search(string title = "", string objNum = "", string objCat = "") =>
            browser.Post("btSearch", ("txtSearchTitle", title), ("txtSearchObjNum", objNum), ("txtSearchObjCat", objCat));

        /// <summary>
        /// Searching by all three fields narrows the list to the new record. Posting the first
        /// row's link target then opens its details.
        /// </summary>
        private async Task CreateAndOpen(string title, string objNum, string objCat)
        {
            await Create(title, objNum, objCat);
            await Search(title, objNum, objCat);
            await browser.Post(Rows()[0].Groups[1].Value);
        }

        [Fact]
        public async Task CreateStoresARecordThatHasATitle()
        {
            await Create("Create vase", "CR-1", "create-ceramics");
            Assert.Equal("Record saved sucessfully", Text("message"));
            await Search(objNum: "CR-1");
            // Assert.Single fails unless exactly one row came back; group 3 of that row is its
            // title.
            Assert.Equal("Create vase", Assert.Single(Rows()).Groups[3].Value);

            // A record with an empty title is refused, and the search after it shows that nothing
            // was stored.
            await Create("", "CR-2", "create-ceramics");
            Assert.Equal("There are empty mandatory fields", Text("message"));
            await Search(objNum: "CR-2");
            Assert.Equal("No results were found.", Text("message"));
        }

        [Fact]
        public async Task SearchListsTheRecordsThatMatchEveryCriterion()
        {
            await Create("Search bowl", "SE-1", "search-glass");
            await Create("Search cup", "SE-2", "search-glass");
            await Search(objCat: "search-glass");
            Assert.Equal("2", Text("totalRecords"));
            // Rows come back in the order the records were created, each as its object number,
            // then its title.
            Assert.Equal(new[] { "SE-1 Search bowl", "SE-2 Search cup" }, Rows().Select(r => r.Groups[2].Value + " " + r.Groups[3].Value));
            await Search(objNum: "SE-2", objCat: "search-glass");
            Assert.Equal(new[] { "SE-2" }, ObjNums());
            // A title that holds an apostrophe must still match exactly.
            await Create("Search Tom's mug", "SE-3", "search-tin");
            await Search(title: "Search Tom's mug");
            Assert.Equal(new[] { "SE-3" }, ObjNums());

            // Searching with every field empty gives a message instead of results.
            await Search();
            Assert.Equal("No criteria introduced.", Text("message"));
            await Search(title: "Search nothing");
            Assert.Equal("No results were found.", Text("message"));
            // With no results, the results box is not rendered at all.
            Assert.DoesNotContain("id=\"resultsBox\"", browser.Html);
        }

        [Fact]
        public async Task NextAndPreviousPageThroughTenRecordsAtATime()
        {
            // Twelve records at ten per page give two pages: PA-1 to PA-10, then PA-11 and PA-12.
            for (int i = 1; i <= 12; i++)
                await Create("Paging plate " + i, "PA-" + i, "paging-silver");
            string firstPage = "1 of 2: " + string.Join(" ", Enumerable.Range(1, 10).Select(i => "PA-" + i));
            string Page() => Text("currPage") + " of " + Text("totalPages") + ": " + string.Join(" ", ObjNums());
            await Search(objCat: "paging-silver");
            Assert.Equal(firstPage, Page());

            await browser.Post("btNext");
            Assert.Equal("2 of 2: PA-11 PA-12", Page());
            // Pressing Next on the last page keeps the same page.
            await browser.Post("btNext");
            Assert.Equal("2 of 2: PA-11 PA-12", Page());
            await browser.Post("btPrevious");
            Assert.Equal(firstPage, Page());
        }

        [Fact]
        public async Task AClickOnAResultOpensItsDetails()
        {
            await CreateAndOpen("Open jug", "OP-1", "open-pewter");
            Assert.Equal(("Open jug", "OP-1", "open-pewter"), (Value("txtDetailTitle"), Value("txtDetailObjNum"), Value("txtDetailObjCat")));
            Assert.Contains("id=\"btSaveRecord\"", browser.Html);
            Assert.Contains("id=\"btDeleteRecord\"", browser.Html);
            // An opened record offers Save and Delete, but not Create.
            Assert.DoesNotContain("id=\"btCreateRecord\"", browser.Html);
        }

        [Fact]
        public async Task SaveStoresTheChangedFields()
        {
            await CreateAndOpen("Save spoon", "SA-1", "save-silver");
            await browser.Post("btSaveRecord", ("txtDetailTitle", "Saved spoon"));
            Assert.Equal("Record saved sucessfully", Text("message"));
            await Search(title: "Saved spoon");
            Assert.Equal(new[] { "SA-1" }, ObjNums());
            await Search(title: "Save spoon");
            Assert.Equal("No results were found.", Text("message"));
        }

        [Fact]
        public async Task DeleteRemovesTheRecord()
        {
            await CreateAndOpen("Delete fork", "DE-1", "delete-silver");
            // A second Browser has its own cookies, so it is a separate session. It opens the same
            // record through the first result row's link name, which Post sends as __EVENTTARGET.
            Browser other = new Browser();
            await other.Open();
            await other.Post("btSearch", ("txtSearchObjNum", "DE-1"));
            await other.Post("rptResults$ctl00$lnkRecord");

            await browser.Post("btDeleteRecord");
            Assert.Equal("Record deleted sucessfully", Text("message"));
            await Search(objNum: "DE-1");
            Assert.Equal("No results were found.", Text("message"));

            // Saving from the other session after the delete must report the record missing rather
            // than save it.
            await other.Post("btSaveRecord", ("txtDetailTitle", "Saved fork"));
            Assert.Contains("does not exist", other.Html);
            Assert.DoesNotContain("Record saved sucessfully", other.Html);
        }

        [Fact]
        public async Task ClearEmptiesTheSearchAndHidesResultsAndDetails()
        {
            await CreateAndOpen("Clear box", "CL-1", "clear-wood");
            await browser.Post("btClear");
            // Clear empties all three search inputs and removes both the results box and the
            // details box.
            Assert.Equal(new[] { "", "", "" }, new[] { Value("txtSearchTitle"), Value("txtSearchObjNum"), Value("txtSearchObjCat") });
            Assert.DoesNotContain("id=\"resultsBox\"", browser.Html);
            Assert.DoesNotContain("id=\"detailsBox\"", browser.Html);
        }
    }
}
