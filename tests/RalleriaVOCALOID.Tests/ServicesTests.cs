using System.Collections.ObjectModel;
using System.Reflection;
using Newtonsoft.Json;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.DSE;
using Ralleria.VOCALOID.VCSLib;
using Ralleria.VOCALOID.VSGKit;
using Ralleria.VOCALOID.WebConfig;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class ServicesTests
    {
        /// <summary>
        /// A fixed UTC instant keeps the canonical strings and signatures reproducible.
        /// </summary>
        private static readonly DateTime SignDate = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        /// <summary>
        /// Finds a non-public static or instance method by name and passes the target only to
        /// instance methods.
        /// </summary>
        private static object CallPrivate(object target, Type type, string name, params object[] args)
        {
            var method = type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            return method.Invoke(method.IsStatic ? null : target, args);
        }

        // Activation signing: canonical string in its fixed field order, SHA-256 of it as hex,
        // then HMAC-SHA256 of that hex keyed with the secret.
        [Fact]
        public void ActivationRequestSignsTheCanonicalString()
        {
            var api = VCSActivationAPI.Shared();
            var canonical = (string)CallPrivate(api, typeof(VCSActivationAPI), "CanonicalString",
                "POST", "/activation/validate", "{\"products\":[]}", "AK", SignDate);
            // Fields are joined by \n in the order method, path, body, access key, time; the time
            // is ISO 8601 with a +00:00 offset.
            Assert.Equal("POST\n/activation/validate\n{\"products\":[]}\nAK\n2024-01-02T03:04:05+00:00", canonical);

            var signature = (string)CallPrivate(api, typeof(VCSActivationAPI), "Signature",
                "POST", "/activation/validate", "{\"products\":[]}", SignDate, "AK", "SK");
            // Lowercase hex; any change to the field order or to the time format changes it.
            Assert.Equal("89b1b3c769bf5e9c661cb40eb073f14d14c0add4f67cb3388e92d27ebbcd705a", signature);
        }

        [Fact]
        public void ContentServerSignsWithUnixSeconds()
        {
            var canonical = (string)CallPrivate(VCSServerAPI.Shared(), typeof(VCSServerAPI), "CanonicalString",
                "POST", "/api/v2/contents/7", "{}", "user", SignDate);
            // The content server puts the same instant as Unix seconds.
            Assert.Equal("POST\n/api/v2/contents/7\n{}\nuser\n1704164645", canonical);
        }

        [Fact]
        public void ValidationRequestBodyListsProductsInFixedOrder()
        {
            var param = new VCSValidationParam(new Collection<VCSValidationParamProduct>
            {
                new VCSValidationParamProduct("S-1", new Collection<string> { "C1", "C2" }, "00AA", true),
            });
            // Property names, their order and the component order are fixed.
            Assert.Equal("{\"products\":[{\"serialCode\":\"S-1\",\"componentIDs\":[\"C1\",\"C2\"],\"macAddress\":\"00AA\",\"detail\":true}]}",
                param.ToJsonString());
        }

        [Fact]
        public void ValidationResponseReadsProductsAndOptionalFields()
        {
            var response = new VCSValidationResponse(
                "{\"data\":{\"products\":[{\"serialCode\":\"S-1\",\"timeLimit\":\"\",\"results\":[" +
                "{\"componentID\":\"C1\",\"activatedTime\":\"2024-01-02T03:04:05Z\",\"remainingCount\":2,\"totalCount\":3,\"validity\":true}," +
                "{\"componentID\":\"C2\",\"remainingCount\":1.5,\"validity\":false}]}]}}");
            var product = Assert.Single(response.Products);
            Assert.Equal("S-1", product.SerialCode);
            // An empty time limit is read as null.
            Assert.Null(product.TimeLimit);
            Assert.True(product.Results[0].Validity);
            Assert.Equal(2, product.Results[0].RemainingCount);
            Assert.NotNull(product.Results[0].ActivatedTime);
            Assert.False(product.Results[1].Validity);
            // A fractional remaining count is not truncated but read as null.
            Assert.Null(product.Results[1].RemainingCount);
            Assert.Null(product.Results[1].ActivatedTime);

            // A JSON null gives an empty product list.
            Assert.Empty(new VCSValidationResponse("null").Products);
            // A result without validity is not taken as valid: the parse fails.
            Assert.ThrowsAny<Exception>(() => new VCSValidationResponse(
                "{\"data\":{\"products\":[{\"serialCode\":\"S\",\"results\":[{\"componentID\":\"C\"}]}]}}"));
        }

        [Fact]
        public void ActivationErrorResponseReadsCodeAndMessage()
        {
            var error = new VCSActivationErrorResponse("{\"error\":{\"code\":401,\"message\":\"denied\"}}");
            Assert.Equal(401, error.ErrorCode);
            Assert.Equal("denied", error.ErrorMessage);
            // A JSON null gives code 0, but an object without an error member throws.
            Assert.Equal(0, new VCSActivationErrorResponse("null").ErrorCode);
            Assert.ThrowsAny<Exception>(() => new VCSActivationErrorResponse("{\"other\":1}"));
        }

        [Fact]
        public void ServerStatusGroupsCodesByThousands()
        {
            // Codes are grouped by thousands: 200123 is success, and 404001 is both not found and
            // a client error.
            var ok = new VCSServerStatusResponse(JsonConvert.DeserializeObject<dynamic>("{\"status\":\"ok\",\"code\":\"200123\",\"message\":\"\"}"));
            Assert.True(ok.IsSuccess);
            var notFound = new VCSServerStatusResponse(JsonConvert.DeserializeObject<dynamic>("{\"status\":\"ng\",\"code\":\"404001\"}"));
            Assert.True(notFound.IsNotFound);
            Assert.True(notFound.IsClientError);
            var broken = new VCSServerStatusResponse(JsonConvert.DeserializeObject<dynamic>("{\"status\":\"ng\",\"code\":\"x\"}"));
            // An unparseable code becomes 499999, which is not success.
            Assert.Equal(499999, broken.Code);
            Assert.False(broken.IsSuccess);
        }

        [Fact]
        public void ContentAndNewsResponsesParseTheirLists()
        {
            var contents = new VCSContentResponse(
                "{\"status\":\"ok\",\"code\":\"200000\",\"total_entries\":2,\"contents\":[" +
                "{\"id\":7,\"drp\":\"000060\",\"name\":\"Pack\",\"kind\":\"Media\",\"date\":\"2024-05-01T00:00:00\",\"file_size\":1200}," +
                "{\"id\":8,\"drp\":\"000060\",\"name\":\"Skill\",\"kind\":\"SingingSkill\",\"file_size\":null}]}");
            Assert.True(contents.StatusResponse.IsSuccess);
            Assert.Equal(2, contents.TotalEntries);
            Assert.Equal(1200, contents.Contents[0].FileSize);
            Assert.Equal(new DateTime(2024, 5, 1), contents.Contents[0].Date);
            // A null file size stays null, and a missing url becomes an empty string.
            Assert.Null(contents.Contents[1].FileSize);
            Assert.Equal(string.Empty, contents.Contents[1].Url);

            var detail = new VCSContentDetailResponse("{\"status\":\"ok\",\"code\":\"200000\",\"content\":{\"id\":7,\"drp\":\"000060\",\"name\":\"Pack\",\"kind\":\"Media\",\"url\":\"https://files.example/7.zip\"}}");
            Assert.Equal("https://files.example/7.zip", detail.Content.Url);

            var news = new VCSNewsResponse(
                "{\"status\":\"ok\",\"code\":\"200000\",\"total_entries\":1,\"news\":[{\"id\":1,\"title\":\"T\",\"body\":\"B\",\"date\":\"2024-05-01T00:00:00\"," +
                "\"products\":[{\"drp\":\"000060\",\"en_name\":\"Editor\"}],\"tags\":[\"a\"]}]}");
            var article = Assert.Single(news.News);
            Assert.Equal("Editor", article.Products[0].ENName);
            // Missing names and urls become empty strings and missing images an empty list.
            Assert.Equal(string.Empty, article.Products[0].JPName);
            Assert.Equal(string.Empty, article.ArticleUrl);
            Assert.Empty(article.Images);
        }

        [Fact]
        public void QueryStringsKeepFixedOrderAndSkipUnsetParts()
        {
            var content = new VCSContentParam { Num = 20, DateSort = true };
            content.Tags.Add("a");
            content.Drps.Add("000060");
            // The parts always come in the order num, date_sort, tags, drps, with brackets
            // unescaped; a default param gives an empty string.
            Assert.Equal("num=20&date_sort=desc&tags[]=a&drps[]=000060", content.QueryString);
            Assert.Equal(string.Empty, new VCSContentParam().QueryString);

            var news = new VCSNewsParam { Num = 10, Page = 2, Lang = "en" };
            news.Drps.Add("000060");
            Assert.Equal("num=10&page=2&lang=en&drps[]=000060", news.QueryString);
        }

        [Fact]
        public void VersionsCompareByMajorMinorRevision()
        {
            // Parts compare as numbers, major first.
            Assert.True(new VCSAppVersion("5.9.9").Less(new VCSAppVersion("6.0.0")));
            Assert.True(new VCSAppVersion("6.1.2").Less(new VCSAppVersion(6, 1, 3)));
            Assert.False(new VCSAppVersion("6.1.3").Less(new VCSAppVersion("6.1.3")));
            Assert.False(new VCSAppVersion("6.1.3").Less(null));
            // A string without three parts reads as 0.0.0.
            Assert.True(new VCSAppVersion("6.1").Equal(new VCSAppVersion(0, 0, 0)));
            // A fourth part is dropped.
            Assert.Equal("6.1.2", new VCSAppVersion("6.1.2.9").DisplayDescription());
            Assert.Throws<FormatException>(() => new VCSAppVersion("6.x.1"));

            // 10 is greater than 9 here, so "1.10.0" is not less than "1.9.5".
            Assert.False(new VCSVoiceBankVersion("1.10.0").Less(new VCSVoiceBankVersion("1.9.5")));
            Assert.True(new VCSVoiceBankVersion(1, 9, 5).Less(new VCSVoiceBankVersion("1.10.0")));

            var response = new VCSAppVersionResponse("{\"status\":\"ok\",\"code\":\"200000\",\"version\":{\"major\":6,\"minor\":2,\"revision\":0}}");
            Assert.True(new VCSAppVersion("6.1.9").Less(response.Version));
            // A missing version is read as null.
            Assert.Null(new VCSVoiceBankVersionResponse("{\"status\":\"ok\",\"code\":\"200000\"}").Version);
        }

        [Fact]
        public void NewsPagesRoundUpAndStopAt99()
        {
            var service = new VCSNewsService { TotalEntries = 23 };
            // Page counts round up and stop at 99; a page size of 0 gives 0 pages rather than
            // dividing by zero.
            Assert.Equal(3, service.PageCount);
            service.TotalEntries = 1500;
            Assert.Equal(99, service.PageCount);
            service.CountPerPage = 0;
            Assert.Equal(0, service.PageCount);
        }

        private static VCSContentDetail Content(int id, string name, string kind, string date, long? size)
        {
            // Omits file_size when no size is given.
            return new VCSContentDetail(JsonConvert.DeserializeObject<dynamic>(
                "{\"id\":" + id + ",\"drp\":\"000060\",\"name\":\"" + name + "\",\"kind\":\"" + kind + "\",\"date\":\"" + date + "\"" +
                (size.HasValue ? ",\"file_size\":" + size.Value : string.Empty) + "}"));
        }

        // Newest first by default; a click on the same column flips it, another column becomes
        // the primary one; ties fall back to the name.
        [Fact]
        public void ContentsSortByColumnAndDirection()
        {
            var items = new List<VSGContentItem>
            {
                new VSGContentItem(Content(1, "B", "Media", "2024-01-01T00:00:00", 10), new VSGInstallStatus(), true),
                new VSGContentItem(Content(2, "A", "Media", "2024-03-01T00:00:00", 30), new VSGInstallStatus(), true),
                new VSGContentItem(Content(3, "C", "Media", "2024-01-01T00:00:00", 20), new VSGInstallStatus(), true),
            };
            var sorter = new ContentItemSorter();
            items.Sort(sorter);
            // Newest first; ids 1 and 3 share a date, so the name orders them, B before C.
            Assert.Equal(new[] { 2, 1, 3 }, items.Select(item => item.Detail.Id));

            sorter.Flip(sorter.Primary);
            items.Sort(sorter);
            // Flipping reverses the dates but ties still go by name ascending.
            Assert.Equal(new[] { 1, 3, 2 }, items.Select(item => item.Detail.Id));

            sorter.Primary = CellColumn.headerNameToCellColumn("SizeDescription");
            items.Sort(sorter);
            // Sizes 10, 20, 30 ascending give 1, 3, 2; the flip reverses them.
            Assert.Equal(new[] { 1, 3, 2 }, items.Select(item => item.Detail.Id));
            sorter.Flip(sorter.Primary);
            items.Sort(sorter);
            Assert.Equal(new[] { 2, 3, 1 }, items.Select(item => item.Detail.Id));
        }

        // Only real serial codes go to the activation service, one product per serial with all
        // its components.
        [Fact]
        public void ValidationParamGroupsComponentsBySerialAndSkipsPlaceholders()
        {
            var components = new Dictionary<string, string>
            {
                { "C2", "S-1" }, { "C1", "S-1" }, { "C3", "S-2" }, { "C4", "default" }, { "C5", "splice" },
            };
            var param = VSGActivationValidation.BuildValidationParam(components, "00AA");
            Assert.Equal(2, param.Products.Count);
            // The components of one serial are listed sorted.
            Assert.Equal(new[] { "C1", "C2" }, param.Products[0].ComponentIDs);
            Assert.Equal("S-2", param.Products[1].SerialCode);
        }

        // The activation check stays in force: a failed request (no key), an error reply, a
        // missing or invalid result or a passed time limit all leave the component unvalidated.
        [Fact]
        public void OnlyValidResultsActivateComponents()
        {
            var param = VSGActivationValidation.BuildValidationParam(new Dictionary<string, string> { { "C1", "S-1" }, { "C2", "S-1" }, { "C3", "S-2" } }, "00AA");
            var now = new DateTime(2024, 6, 1);
            // A failed request and an error reply both leave every component unvalidated.
            Assert.Equal(3, VSGActivationValidation.UnvalidatedComponents(param, new VCSValidationResponseResult(new Exception("invalid credential.")), now).Count);
            Assert.Equal(3, VSGActivationValidation.UnvalidatedComponents(param,
                new VCSValidationResponseResult(null, new VCSActivationErrorResponse("{\"error\":{\"code\":401,\"message\":\"denied\"}}")), now).Count);

            var response = new VCSValidationResponse(
                "{\"data\":{\"products\":[{\"serialCode\":\"S-1\",\"results\":[{\"componentID\":\"C1\",\"validity\":true},{\"componentID\":\"C2\",\"validity\":false}]}," +
                "{\"serialCode\":\"S-2\",\"timeLimit\":\"2024-05-01T00:00:00\",\"results\":[{\"componentID\":\"C3\",\"validity\":true}]}]}}");
            // C2 is invalid and C3's time limit has passed by now; with a check time before the
            // limit only C2 stays unvalidated.
            Assert.Equal(new[] { "C2", "C3" }, VSGActivationValidation.UnvalidatedComponents(param, new VCSValidationResponseResult(response, null), now));
            Assert.Equal(new[] { "C2" }, VSGActivationValidation.UnvalidatedComponents(param, new VCSValidationResponseResult(response, null), new DateTime(2024, 4, 1)));
        }

        // Installed contents (by id in the install list) are shown installed and unpicked.
        [Fact]
        public void ContentRowsShowWhatIsInstalled()
        {
            var rows = VSGContentItem.FromContents(
                new[] { Content(7, "A", "Media", "2024-01-01T00:00:00", 1), Content(8, "B", "Media", "2024-01-01T00:00:00", 1) },
                new Dictionary<string, bool> { { "7", true }, { "8", false } });
            // Keys are content ids as strings; true marks the row installed and unpicked, false
            // leaves it to install and picked.
            Assert.Equal(VSGInstallStatus.EnumVSGInstallStatus.Installed, rows[0].Status.Value);
            Assert.False(rows[0].IsChecked);
            Assert.Equal(VSGInstallStatus.EnumVSGInstallStatus.NotInstalled, rows[1].Status.Value);
            Assert.True(rows[1].IsChecked);
        }

        private sealed class InstallRecorder : IVSGContentsInstallerDelegate
        {
            public List<VSGInstallItem> Completed;
            public void ContentsInstallProgressNotification(VSGContentsInstaller installer, float progress) { }
            public void ContentsInstallDidComplete(VSGContentsInstaller installer, List<VSGInstallItem> items) => Completed = items;
            public VCSContentDetailKey ContentsInstallGetDetailKey(string drp) => new VCSContentDetailKey();
            /// <summary>
            /// Only the Media kind has an install folder.
            /// </summary>
            public Dictionary<string, string> ContentsInstallGetInstallPathDictionary() => new Dictionary<string, string> { { "Media", Path.Combine(Path.GetTempPath(), "media") } };
        }

        // A content whose kind has no install folder fails before anything is asked of the
        // service, and the run still reports every content at its end.
        [Fact]
        public async Task ContentOfUnknownKindFailsWithoutRequest()
        {
            var recorder = new InstallRecorder();
            var installer = new VSGContentsInstaller(recorder);
            await installer.Install(new List<VCSContentDetail> { Content(9, "X", "Unknown", "2024-01-01T00:00:00", 1) });
            var item = Assert.Single(recorder.Completed);
            Assert.Equal(VSGInstallStatus.EnumVSGInstallStatus.Failed, item.Status.Value);
            Assert.Equal(VSGFailReason.EnumVSGFailReason.Other, item.Status.Reason.Value.Value);
            // The installer is no longer busy once the failed run has reported.
            Assert.False(installer.IsInstalling);
        }

        [Fact]
        public void InstallListRoundTripsThroughJson()
        {
            var list = new Dictionary<string, bool> { { "7", true }, { "8", false } };
            var json = VSGMain.ContentInstallListDicToJSON(list);
            Assert.Equal(list, VSGMain.ContentInstallListJSONToDic(json));
            // A null list writes JSON that reads back empty, and so does a JSON null; malformed
            // JSON throws.
            Assert.Empty(VSGMain.ContentInstallListJSONToDic(VSGMain.ContentInstallListDicToJSON(null)));
            Assert.Empty(VSGMain.ContentInstallListJSONToDic("null"));
            Assert.ThrowsAny<JsonException>(() => VSGMain.ContentInstallListJSONToDic("{"));
        }

        // With the user's consent (a client id) an executed command is posted to the analytics
        // endpoint that services.json names, with the key as query parameters.
        [Fact]
        public async Task AnalyticsEventReachesTheEndpointOfTheSettingsWithConsent()
        {
            // Port 0 makes the system pick a free port, which is released for the HttpListener to
            // take.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/mp/collect/");
            listener.Start();

            // A unique name keeps runs apart; the file is deleted right after loading, so the
            // settings live on in memory.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ServiceSettings.FileName);
            File.WriteAllText(path, "{\"analyticsEndpointUrl\":\"http://127.0.0.1:" + port + "/mp/collect/\"," +
                "\"credentials\":{\"GA\":{\"name\":\"G-1\",\"value\":\"secret\"}}}");
            var settings = ServiceSettings.Load(path);
            File.Delete(path);
            var keys = new DSEManager();
            keys.Initialize(settings);
            var controller = new AnalyticsController(() => settings, () => "client", () => keys.GetCredential(DSECredentialType.GA));
            controller.SendExecuteCommand("JoinEvents");

            var received = listener.GetContextAsync();
            // The 30-second bound turns a missing post into a failure instead of a hang.
            Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(30))));
            var context = await received;
            Assert.Equal("POST", context.Request.HttpMethod);
            // The query parameters take the credential's name and value.
            Assert.Equal("G-1", context.Request.QueryString["measurement_id"]);
            Assert.Equal("secret", context.Request.QueryString["api_secret"]);
            var body = JsonConvert.DeserializeObject<dynamic>(new StreamReader(context.Request.InputStream).ReadToEnd());
            Assert.Equal("client", (string)body.client_id);
            Assert.Equal("executeCommand", (string)body.events[0].name);
            Assert.Equal("JoinEvents", (string)body.events[0]["params"].choice);
            // Closing the response lets the controller's request finish.
            context.Response.Close();
        }

        private sealed class StyleChanged : ITrackedEvent
        {
            public TrackedEventKind Kind => TrackedEventKind.ChangeStylePreset;
        }

        // A style change is reported only when it was marked inside the guarded scope; the events
        // are read once the scope has ended.
        [Fact]
        public void TrackerKeepsEventsMarkedInsideTheScope()
        {
            var tracker = ScopedEventTracker.Instance;
            // Outside any guard an event is refused and not kept.
            Assert.False(tracker.MarkEvent(new StyleChanged()));
            using (new ScopedEventTrackerGuard(tracker, [TrackedEventKind.ChangeStylePreset]))
            {
                Assert.True(tracker.MarkEvent(new StyleChanged()));
                // Marked events are not visible while the scope is still open.
                Assert.Empty(tracker.Events(TrackedEventKind.ChangeStylePreset));
            }
            Assert.Single(tracker.Events(TrackedEventKind.ChangeStylePreset));
            using (new ScopedEventTrackerGuard(tracker, [TrackedEventKind.ChangeStylePreset]))
            {
            }
            // A new guard clears the events of the previous scope.
            Assert.Empty(tracker.Events(TrackedEventKind.ChangeStylePreset));
        }

        // No setting holds a key by default, so no authenticated request (activation, content,
        // news) can be sent.
        [Fact]
        public void CredentialsComeOnlyFromTheSettings()
        {
            var defaults = ServiceSettings.Parse("{}");
            var empty = new DSEManager();
            Assert.Equal(DSEResult.Successful, empty.Initialize(defaults));
            // Empty settings initialise fine but provide no credential.
            Assert.Null(empty.GetCredential(DSECredentialType.Activation));

            var settings = ServiceSettings.Parse(
                "{\"contentServiceUrl\":\"http://localhost:3000/api/v2\",\"credentials\":{\"Server\":{\"name\":\"user\",\"value\":\"key\"}}}");
            var manager = new DSEManager();
            Assert.Equal(DSEResult.Successful, manager.Initialize(settings));
            Assert.Equal("user", manager.GetCredential(DSECredentialType.Server).Name);
            Assert.Null(manager.GetCredential(DSECredentialType.Activation));
            // Null settings are an error.
            Assert.Equal(DSEResult.Error, manager.Initialize(null));
        }
    }
}
