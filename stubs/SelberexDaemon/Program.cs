// Plain stand-in for the product's download daemon, a separate program whose source is not part
// of this tree. It downloads nothing: it only lets the client start and run. It listens on
// 127.0.0.1:<--listen-port> (other arguments are ignored), exits with code 1 when that port is
// taken, and answers each POST /<service> {method, access_token, parameters} with
// {"status":{"status":0,"error_message":null},"response":{...}} holding plain values: empty
// lists, false, 0, "". Sign-in is accepted, the quota is reported as used up (unpaid), and a
// method it does not know answers status 3 (MethodNotFound). The movies, forum and text-group
// pages and the offer popup are switched on, and every address it hands out (account, Facebook,
// movies, forum, text groups, offer) points at this stand-in itself: GET /json/groups answers one
// placeholder text group in the shape TextGroupViewModel reads, any other GET a short HTML page
// that says it is the stand-in's page. A request it cannot read answers status 400.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace SelberexDaemon
{
    internal static class Program
    {
        // A Solr result with no documents, as the client reads the "raw" fields (base64 of UTF-8).
        private static readonly string EmptySolr = Convert.ToBase64String(Encoding.UTF8.GetBytes(
            "{\"responseHeader\":{\"status\":0,\"QTime\":0},\"response\":{\"numFound\":0,\"start\":0,\"docs\":[]}}"));

        private static readonly object[] None = new object[0];

        private static readonly Dictionary<string, object> Empty = new Dictionary<string, object>();

        // The port the client starts it with (--listen-port); the addresses it hands out are its own.
        private static readonly string[] Args = Environment.GetCommandLineArgs();
        private static readonly int Port = int.Parse(Args[Array.IndexOf(Args, "--listen-port") + 1]);
        private static readonly string Site = "http://127.0.0.1:" + Port + "/";

        private static Dictionary<string, object> R(params object[] pairs)
        {
            var response = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                response[(string) pairs[i]] = pairs[i + 1];
            }
            return response;
        }

        // "service/method" -> response; every request the client sends is here.
        private static readonly Dictionary<string, Dictionary<string, object>> Answers = new Dictionary<string, Dictionary<string, object>>
        {
            { "auth/request_access_token", R("access_token", "stand-in-token") },
            { "auth/set_user", Empty },
            { "auth/logout", Empty },
            { "auth/set_environment", Empty },
            // Stands in for a paid service: authoritatively no quota and no bonus left.
            { "auth/request_quota_info", R("quota_status", 1, "quota_left", 0, "bonus_status", 1, "bonus_left", 0) },
            { "auth/request_customer_flags", R("flags", None) },
            { "daemon/ping", R("pong", true, "pid", Environment.ProcessId) },
            { "daemon/shutdown", Empty },
            { "daemon/get_autoupdate_url", R("url", "") },
            // The offer popup opens, but with threshold 0 the quota stays unpaid.
            { "daemon/get_super_cc_special", R("enabled", true, "url", Site + "super_cc_special", "threshold", 0) },
            { "daemon/get_member_account_link", R("value", Site + "account") },
            { "daemon/get_facebook_url", R("value", Site + "facebook") },
            { "daemon/get_error_report_url", R("value", "") },
            { "daemon/get_movies_enabled", R("value", true) },
            { "daemon/get_forums_enabled", R("value", true) },
            { "daemon/get_textgroups_enabled", R("value", true) },
            { "daemon/get_movies_url", R("value", Site + "movies") },
            { "daemon/get_forum_url", R("value", Site + "forum") },
            { "daemon/get_textgroups_base_url", R("value", Site + "textgroups/") },
            { "daemon/set_preferred_language", Empty },
            { "daemon/unset_preferred_language", Empty },
            { "daemon/get_par2_enabled", R("value", false) },
            { "daemon/get_extract_enabled", R("value", false) },
            { "daemon/get_use_alternative_port", R("value", false) },
            { "daemon/get_download_directory", R("value", "") },
            { "daemon/request_log_level", R("log_level", "INFO") },
            { "daemon/set_par2_enabled", Empty },
            { "daemon/set_par2_cleanup", Empty },
            { "daemon/set_extract_enabled", Empty },
            { "daemon/set_extract_cleanup", Empty },
            { "daemon/set_use_alternative_port", Empty },
            { "daemon/set_download_directory", Empty },
            { "daemon/set_log_level", Empty },
            { "smart_search/list", R("smart_searches", None) },
            { "smart_search/add_or_replace", R("id", 0) },
            { "smart_search/set_latest_seen", Empty },
            { "smart_search/remove", Empty },
            { "smart_search/update_smart_search", R("new_filegroups", 0) },
            { "smart_search/get", R("id", 0, "name", "", "query", "", "language", "", "media_type", "unknown", "search_predicates", None, "ui_hints", "") },
            { "smart_search/get_results", R("raw", EmptySolr, "latest_seen_filegroup", null) },
            { "search/search_filegroups", R("raw", EmptySolr) },
            { "search/search_files", R("files", None) },
            { "search/get_files_for_filegroup", R("files", None) },
            { "browse/browse_filegroups", R("raw", EmptySolr) },
            { "browse/request_newsgroups", R("newsgroups", None) },
            { "browse/request_newsgroup_categories", R("categories", None) },
            { "browse/add_or_replace_newsgroup_category", Empty },
            { "browse/delete_newsgroup_category", Empty },
            { "thumbnail/request_video_thumbnail_information", R("results", None) },
            { "thumbnail/request_picture_thumbnails", R("max_results", 0, "thumbnails", None) },
            { "thumbnail/request_picture_thumbnails_query", R("max_results", 0, "thumbnails", None) },
            { "rating/set_rating", Empty },
            { "rating/set_language_rating", Empty },
            { "rating/get_rating", R("rating", "neutral") },
            { "rating/get_language_rating", R("language", "unknown") },
            { "comment/request_comments", R("comments", None) },
            { "comment/send_comment", Empty },
            { "library/get_library_entries", R("entries", None) },
            { "library/categorize_library_entry", R("empty", true, "size", 0, "type", "", "files", None) },
            { "library/categorize_folder", R("empty", true, "files", None) },
            { "download/request_download_status", R("downloads", None, "stop_reason", 0) },
            { "download/queue_filegroup", R("download_id", 0) },
            { "download/queue_file", R("download_id", 0) },
            { "download/queue_nzb_file", R("download_id", 0) },
            { "download/set_download_queue_position", Empty },
            { "download/remove_all_finished_downloads", Empty },
            { "download/pause_all_downloads", Empty },
            { "download/resume_all_downloads", Empty },
            { "download/resume_download", Empty },
            { "download/pause_download", Empty },
            { "download/remove_download", Empty },
            { "download/analyze_nzb_file", R("infos", None) },
            { "download/get_download_mode", R("mode", 0) },
            { "download/set_download_mode", Empty },
            { "download/set_speed_limit", Empty },
            { "download/get_speed_limit", R("speed_limit", 0) },
        };

        private static int Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, Port);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                // The client takes exit code 1 as "port in use" and retries on the next port.
                return 1;
            }
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        // Minimal HTTP/1.1 with keep-alive: each request carries its body by Content-Length.
        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string requestLine;
                    while ((requestLine = ReadLine(stream)) != null && requestLine.Length > 0)
                    {
                        string[] request = requestLine.Split(' ');
                        string service, method;
                        try
                        {
                            int length = 0;
                            string header;
                            while ((header = ReadLine(stream)) != null && header.Length > 0)
                            {
                                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                {
                                    length = int.Parse(header.Substring(15).Trim());
                                }
                            }
                            var body = new byte[length];
                            stream.ReadExactly(body, 0, length);

                            service = request[1].Trim('/');
                            if (request[0] == "GET")
                            {
                                // The stand-in's own pages: what a browser or TextGroupViewModel asks for.
                                if (service == "json/groups")
                                {
                                    Write(stream, "200 OK", "application/json", JsonSerializer.SerializeToUtf8Bytes(
                                        new Dictionary<string, object> { { "1", R("Name", "Stand-in text group", "Id", "1") } }));
                                }
                                else
                                {
                                    Write(stream, "200 OK", "text/html; charset=utf-8", Encoding.UTF8.GetBytes(
                                        "<!DOCTYPE html><html><head><title>Daemon stand-in</title></head><body><p>This is a page of the " +
                                        "download daemon stand-in (" + WebUtility.HtmlEncode(request[1]) + "), not the real site.</p></body></html>"));
                                }
                                continue;
                            }
                            method = JsonDocument.Parse(body).RootElement.GetProperty("method").GetString();
                        }
                        catch (Exception e) when (!(e is IOException))
                        {
                            // Not a request it can read: answered and the connection closed, the stand-in goes on.
                            Write(stream, "400 Bad Request", "text/plain", Encoding.ASCII.GetBytes("Bad request"));
                            return;
                        }
                        Dictionary<string, object> response;
                        int status = Answers.TryGetValue(service + "/" + method, out response) ? 0 : 3;
                        Write(stream, "200 OK", "application/json", JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
                        {
                            { "status", new Dictionary<string, object> { { "status", status }, { "error_message", status == 0 ? null : "Method not found" } } },
                            { "response", response ?? Empty },
                        }));

                        if (status == 0 && service + "/" + method == "daemon/shutdown")
                        {
                            Environment.Exit(0);
                        }
                    }
                }
                catch (IOException)
                {
                    // The client closed the connection.
                }
            }
        }

        private static void Write(Stream stream, string status, string contentType, byte[] content)
        {
            byte[] head = Encoding.ASCII.GetBytes(
                "HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + content.Length + "\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char) b);
                }
            }
            return b == -1 && line.Length == 0 ? null : line.ToString();
        }
    }
}
