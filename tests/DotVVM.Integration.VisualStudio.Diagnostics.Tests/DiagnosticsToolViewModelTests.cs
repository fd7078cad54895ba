/*
 * Checks the path from a received diagnostics message to the tool window's data. A message sent
 * through the messenger becomes a request tab on DiagnosticsToolViewModel, which becomes the
 * selected tab. The tab carries the request URL, the browser name taken from the User-Agent, and
 * the headers sorted into categories. It also holds status, duration and size, and the response
 * view-model JSON, which is parsed into a property tree and written to a file in the temporary
 * storage. A message whose information is null adds no tab.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DotVVM.Framework.Diagnostics.Models;
using DotVVM.Integration.VisualStudio.Diagnostics.Messages;
using DotVVM.Integration.VisualStudio.Diagnostics.Services;
using DotVVM.Integration.VisualStudio.Diagnostics.Storage;
using DotVVM.Integration.VisualStudio.Diagnostics.ViewModels;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Tests
{
    /// <summary>
    /// The tool window's data, as DiagnosticToolWindowService builds it, without its WPF views.
    /// </summary>
    public class DiagnosticsToolViewModelTests
    {
        [Fact]
        public void EachReportBecomesASelectedTabWithHeadersBrowserAndViewModel()
        {
            // Clears the synchronization context on this thread, so the assertions below run with
            // no context set, right after each Send.
            SynchronizationContext.SetSynchronizationContext(null);
            var messenger = new MessengerService();
            var storage = new TemporaryStorage();
            var toolViewModel = new DiagnosticsToolViewModel(messenger, new BrowserIdentificationService(), storage);

            // A message with null information adds nothing, so the view model still reports no
            // requests.
            messenger.Send(new DiagnosticsInformationReceivedMessage(null));
            Assert.False(toolViewModel.HasRequests);

            messenger.Send(new DiagnosticsInformationReceivedMessage(new DiagnosticsInformation
            {
                Url = "/orders",
                Status = 200,
                Duration = 35,
                Size = 1024,
                RequestHeaders = new List<HttpHeaderItem>
                {
                    new HttpHeaderItem { Key = "User-Agent", Value = "Mozilla/5.0 (X11; Linux x86_64; rv:121.0) Gecko/20100101 Firefox/121.0" },
                    new HttpHeaderItem { Key = "X-Trace", Value = "1" },
                },
                ResponseHeaders = new List<HttpHeaderItem> { new HttpHeaderItem { Key = "Content-Type", Value = "text/html" } },
                ResponseViewModelJson = "{\"Count\": 3}",
            }));

            // Assert.Single fails unless the one report produced exactly one tab.
            var tab = Assert.Single(toolViewModel.Requests);
            try
            {
                Assert.True(toolViewModel.HasRequests);
                Assert.Same(tab, toolViewModel.SelectedRequest);
                Assert.Equal("/orders", tab.Request.Url);
                // The detected browser name is "Firefox", taken from the User-Agent value above.
                Assert.Equal("Firefox", tab.BrowserName);
                // User-Agent lands in "Request Context" and X-Trace in "Other"; only these two
                // categories appear, in this order.
                Assert.Equal(new[] { "Request Context", "Other" }, tab.Request.HeaderCategories.Select(c => c.Name));
                Assert.Equal("Message Body", tab.Response.HeaderCategories.Single().Name);
                Assert.Equal((200, 35, 1024L), (tab.Response.Status, tab.Response.Duration, tab.Response.Size));

                // The report has no request view-model JSON, so the request side has no parsed
                // info.
                Assert.Null(tab.RequestViewModel.ViewModelInfo);
                Assert.Equal("3", tab.ResponseViewModel.ViewModelInfo.Properties.Single(p => p.Name == "Count").Value);
                // The response JSON is written unchanged to a file in the temporary storage.
                Assert.Equal("{\"Count\": 3}", File.ReadAllText(tab.ResponseViewModel.JsonFilePath));
                Assert.False(tab.Exception.HasException);
            }
            finally
            {
                storage.Dispose();
                // Path.ChangeExtension with null strips the extension, so this deletes the file
                // path minus its extension; File.Delete does not throw when that file does not
                // exist.
                File.Delete(Path.ChangeExtension(tab.ResponseViewModel.JsonFilePath, null));
            }
        }
    }
}
