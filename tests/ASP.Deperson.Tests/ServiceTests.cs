/*
 * Drives the service end to end over HTTP through TestService, with each test building its own
 * server and SQLite database so no state leaks between tests. The tests cover the Swagger redirect
 * and document, single-value deperson and reperson with per-data-source lookup and traffic
 * logging, the CSV file round trip, the error codes for bad input, and export followed by import
 * into a fresh database. Failures are checked by status plus the ErrorCode field of the JSON body.
 * Expected codes are recomputed with HashHelper from the salts in appsettings.json, so changing a
 * salt changes what these tests expect.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using ASP.Deperson.Logic.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;
using static ASP.Deperson.Tests.TestService;

namespace ASP.Deperson.Tests
{
    /// <summary>
    /// The HTTP jobs through the real Startup, controller, service and a SQLite database.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Error bodies use the capitalised keys ErrorCode and ErrorMessage, while success bodies
        /// use camelCase keys such as depersonValue.
        /// </summary>
        private static void AssertError(HttpResponseMessage response, HttpStatusCode status, string errorCode)
        {
            Assert.Equal(status, response.StatusCode);
            Assert.Equal(errorCode, (string)Json(response)["ErrorCode"]);
        }

        [Fact]
        public void Home_RedirectsToSwagger_AndSwaggerDocumentsTheAttributes()
        {
            using (var service = new TestService())
            {
                var home = service.Send(HttpMethod.Get, "/");
                Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
                // The redirect target is absolute and built from the HostUrl setting, so the
                // expected value follows appsettings.json.
                Assert.Equal(AppSettings["HostUrl"] + "/swagger", home.Headers.Location.ToString());
                Assert.Contains("swagger-ui", Text(service.Send(HttpMethod.Get, "/swagger/index.html")));

                // The generated document must describe the file endpoint's body as required binary
                // text/csv, mark every parameter as required, and declare a CSV response; the
                // single-value endpoint takes JSON and export returns application/csv.
                var paths = Json(service.Send(HttpMethod.Get, "/swagger/v1/swagger.json"))["paths"];
                var depersonFile = paths["/api/v1/depersonfile/{dataSourceCode}"]["post"];
                Assert.Equal("binary", (string)depersonFile["requestBody"]["content"]["text/csv"]["schema"]["format"]);
                Assert.True((bool)depersonFile["requestBody"]["required"]);
                Assert.All(depersonFile["parameters"], p => Assert.True((bool)p["required"]));
                Assert.NotNull(depersonFile["responses"]["200"]["content"]["text/csv"]);
                Assert.NotNull(paths["/api/v1/deperson/{dataSourceCode}"]["post"]["requestBody"]["content"]["application/json"]);
                Assert.NotNull(paths["/api/v1/export"]["get"]["responses"]["200"]["content"]["application/csv"]);
            }
        }

        [Fact]
        public void Deperson_CreatesStableCodePerDataSource_AndRepersonGivesTheValueBack()
        {
            using (var service = new TestService())
            {
                var created = service.Deperson("src1", "kiss.peter@example.hu");
                Assert.Equal(HttpStatusCode.Created, created.StatusCode);
                var code = (string)Json(created)["depersonValue"];
                // The code is the hash of the salt of DepersonTypes entry 2 concatenated with the
                // value, with no separator.
                Assert.Equal(HashHelper.CreateHash(AppSettings["DepersonTypes:2:Salt"] + "kiss.peter@example.hu"), code);

                // A number is accepted as the type too, and the existing pair answers 200.
                var again = service.Deperson("src1", "kiss.peter@example.hu", "5");
                // Repeating an existing source and value pair answers 200 instead of 201 and
                // returns the same code, here with the type given as "5".
                Assert.Equal(HttpStatusCode.OK, again.StatusCode);
                Assert.Equal(code, (string)Json(again)["depersonValue"]);

                var reperson = service.Send(HttpMethod.Get, "/api/v1/reperson/src1/" + code);
                Assert.Equal("kiss.peter@example.hu", (string)Json(reperson)["originalValue"]);

                // Another data source does not know the code.
                AssertError(service.Send(HttpMethod.Get, "/api/v1/reperson/src2/" + code), HttpStatusCode.NotFound, "3002");

                // The log records URL, method and status for each call but must never contain the
                // original value.
                var log = File.ReadAllText(service.TrafficLogPath);
                Assert.Contains("Request: Url: /api/v1/deperson/src1; Method: POST;", log);
                Assert.Contains("Response: Status: Created;", log);
                Assert.Contains("Response: Status: NotFound;", log);
                Assert.DoesNotContain("kiss.peter@example.hu", log);
            }
        }

        [Fact]
        public void Deperson_RejectsUnknownTypeEmptyValueAndValueOffPattern()
        {
            using (var service = new TestService())
            {
                // An unknown type name, the number "7" as type, and an empty value all give 2001.
                AssertError(service.Deperson("src1", "a@b.hu", "nosuchtype"), HttpStatusCode.BadRequest, "2001");
                AssertError(service.Deperson("src1", "a@b.hu", "7"), HttpStatusCode.BadRequest, "2001");
                AssertError(service.Deperson("src1", ""), HttpStatusCode.BadRequest, "2001");

                // Four dotted numbers with one above 255 fail the pattern check with 2002. The
                // message echoes the value and the type name in its canonical casing IpAddress,
                // not the "ipaddress" that was sent.
                var offPattern = service.Deperson("src1", "999.1.1.1", "ipaddress");
                AssertError(offPattern, HttpStatusCode.BadRequest, "2002");
                Assert.Equal("Nem megfelelő adatformátum (999.1.1.1 - IpAddress)", (string)Json(offPattern)["ErrorMessage"]);
            }
        }

        [Fact]
        public void DepersonFile_GivesTheSameCodes_AndRepersonFileGivesTheFileBack()
        {
            using (var service = new TestService())
            {
                var code = (string)Json(service.Deperson("src1", "a@b.hu"))["depersonValue"];
                const string csv = "id;email;ip_address;note\n1;a@b.hu;10.0.0.1;x\n2;c@d.hu;10.0.0.2;a@b.hu\n3;a@b.hu;10.0.0.1;\n";

                // fieldMapping is a comma list of type|column pairs, and fileName sets the
                // Content-Disposition name of the answer.
                var response = service.Send(HttpMethod.Post, "/api/v1/depersonfile/src1?fieldMapping=100|ip_address,5|email&fileName=out.csv", csv);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("out.csv", response.Content.Headers.ContentDisposition.FileName);
                // Deperson output uses bare \n line endings; with \r\n the header row would not
                // match.
                var rows = Text(response).Split('\n');
                Assert.Equal(new[] { "id;email;ip_address;note", $"1;{code};{rows[1].Split(';')[2]};x" }, rows.Take(2));
                Assert.Equal($"3;{code};{rows[1].Split(';')[2]};", rows[3]);
                Assert.EndsWith("a@b.hu", rows[2]);
                // Row 2's IP is checked directly against the salt of DepersonTypes entry 3.
                Assert.Equal(HashHelper.CreateHash(AppSettings["DepersonTypes:3:Salt"] + "10.0.0.2"), rows[2].Split(';')[2]);

                // Reperson mapping lists only column names, with no type. The input is sent with
                // \r\n endings, and reperson output is expected in \r\n form.
                var back = service.Send(HttpMethod.Post, "/api/v1/repersonfile/src1?fieldMapping=ip_address,email&fileName=back.csv", Text(response).Replace("\n", "\r\n"));
                Assert.Equal(HttpStatusCode.OK, back.StatusCode);
                Assert.Equal(csv.Replace("\n", "\r\n"), Text(back));

                // A file with a header only is answered, but not as a valid result.
                Assert.Equal(HttpStatusCode.BadRequest,
                    service.Send(HttpMethod.Post, "/api/v1/depersonfile/src1?fieldMapping=5|email&fileName=x.csv", "email\n").StatusCode);
            }
        }

        [Fact]
        public void FileJobs_AnswerJsonErrors_AndSaveNothingFromAFailedFile()
        {
            using (var service = new TestService())
            {
                // Data source "new" has no pairs yet, which lets the export check below prove that
                // nothing was stored.
                const string deperson = "/api/v1/depersonfile/new?fileName=x.csv&fieldMapping=";
                // 4001 is for a mapping without a type, 4002 for an empty body, 4003 for a mapped
                // column missing from the header, and 4004 for a value failing its pattern in a
                // later row.
                AssertError(service.Send(HttpMethod.Post, deperson + "email", "email\na@b.hu\n"), HttpStatusCode.BadRequest, "4001");
                AssertError(service.Send(HttpMethod.Post, deperson + "5|email", ""), HttpStatusCode.BadRequest, "4002");
                AssertError(service.Send(HttpMethod.Post, deperson + "5|email", "id;mail\n1;a@b.hu\n"), HttpStatusCode.BadRequest, "4003");
                AssertError(service.Send(HttpMethod.Post, deperson + "5|email", "id;email\n1;a@b.hu\n2;c@d.hu\n3;nomail\n"), HttpStatusCode.BadRequest, "4004");

                var columnCount = service.Send(HttpMethod.Post, deperson + "5|email", "id;email\n1;a@b.hu\n2;c@d.hu;x\n");
                AssertError(columnCount, HttpStatusCode.BadRequest, "4006");
                Assert.StartsWith("A 3. sorban", (string)Json(columnCount)["ErrorMessage"]);

                // The valid rows before the failing one were not kept: the data source is unknown.
                AssertError(service.Send(HttpMethod.Get, "/api/v1/export/new?fileName=e.csv"), HttpStatusCode.BadRequest, "6001");

                // Reperson file errors: 5002 for an empty body, 5003 for a missing column, 5004
                // for a short row, and 404 with 3002 for a code the source does not know.
                const string reperson = "/api/v1/repersonfile/new?fileName=x.csv&fieldMapping=email";
                AssertError(service.Send(HttpMethod.Post, reperson, ""), HttpStatusCode.BadRequest, "5002");
                AssertError(service.Send(HttpMethod.Post, reperson, "id;mail\n1;x\n"), HttpStatusCode.BadRequest, "5003");
                AssertError(service.Send(HttpMethod.Post, reperson, "id;email\n1\n"), HttpStatusCode.BadRequest, "5004");
                AssertError(service.Send(HttpMethod.Post, reperson, "id;email\n1;unknowncode\n"), HttpStatusCode.NotFound, "3002");
            }
        }

        [Fact]
        public void Export_WritesThePairs_AndImportAddsThemToAnEmptyDatabaseOnce()
        {
            // Both values outlive the first service so they can be fed to a second service whose
            // database starts empty.
            string exportAll;
            string code;
            using (var service = new TestService())
            {
                code = (string)Json(service.Deperson("src1", "a@b.hu"))["depersonValue"];
                service.Deperson("src2", "Kiss Péter", "name");

                var exportOne = service.Send(HttpMethod.Get, "/api/v1/export/src1?fileName=src1.csv");
                Assert.Equal("src1.csv", exportOne.Content.Headers.ContentDisposition.FileName);
                // Export writes a fixed header and \r\n endings, and names the type in canonical
                // casing, Email, although "email" was sent.
                Assert.Equal("DataSourceCode;OriginalValueType;OriginalValue;DepersonValue\r\nsrc1;Email;a@b.hu;" + code + "\r\n", Text(exportOne));

                exportAll = Text(service.Send(HttpMethod.Get, "/api/v1/export?fileName=all.csv"));
                // Four parts are the header, two pair rows and the empty string after the trailing
                // \r\n.
                Assert.Equal(4, exportAll.Split("\r\n").Length);
            }

            using (var service = new TestService())
            {
                const string added = "Az import sikeresen befejeződött, {0} új rekord került mentésre.";
                // The first import stores both pairs, reperson then finds the original value, and
                // a second import of the same file stores 0 because existing pairs are skipped.
                Assert.Equal(string.Format(added, 2), (string)Json(service.Send(HttpMethod.Post, "/api/v1/import", exportAll))["message"]);
                Assert.Equal("a@b.hu", (string)Json(service.Send(HttpMethod.Get, "/api/v1/reperson/src1/" + code))["originalValue"]);
                Assert.Equal(string.Format(added, 0), (string)Json(service.Send(HttpMethod.Post, "/api/v1/import", exportAll))["message"]);
            }
        }

        [Fact]
        public void Import_RejectsEmptyAndBadFiles_AndKeepsNothingFromThem()
        {
            using (var service = new TestService())
            {
                const string header = "DataSourceCode;OriginalValueType;OriginalValue;DepersonValue\n";
                // 7001 is for an empty body; 7002 is for a wrong header, an unknown type in any
                // row, or a short row.
                AssertError(service.Send(HttpMethod.Post, "/api/v1/import", ""), HttpStatusCode.BadRequest, "7001");
                AssertError(service.Send(HttpMethod.Post, "/api/v1/import", "id;email\n1;a@b.hu\n"), HttpStatusCode.BadRequest, "7002");
                // The first row here is valid, but the whole file is still rejected.
                AssertError(service.Send(HttpMethod.Post, "/api/v1/import", header + "src1;Email;a@b.hu;abc\nsrc1;Nosuch;x;y\n"), HttpStatusCode.BadRequest, "7002");
                AssertError(service.Send(HttpMethod.Post, "/api/v1/import", header + "src1;Email;a@b.hu\n"), HttpStatusCode.BadRequest, "7002");
                // Export of src1 answering 6001 shows that the valid first row of the rejected
                // file was not stored.
                AssertError(service.Send(HttpMethod.Get, "/api/v1/export/src1?fileName=e.csv"), HttpStatusCode.BadRequest, "6001");
            }
        }
    }
}
