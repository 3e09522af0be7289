/*
 * Serves an HTML table of rows from the journaux table on the replicator's embedded HTTP server.
 * OnRequest ignores every path other than /ijournaux. Each non-empty query parameter among
 * processid, journalid, dateid and nurid becomes one condition, and the conditions are joined with
 * AND. At most 5000 rows are read in no_journaux order through the daemon's pool. The level column
 * is shown by its logger.LogLevel name, and the two text columns are HTML-encoded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// L'interface web du réplicateur : la page /ijournaux montre les lignes d'un journal envoyées par les postes
    /// (journalid, dateid, nurid) ou de tout un processus (processid)
    /// </summary>
    public class InterfaceWeb : HttpServer
    {
        private readonly ReplicationDaemon _Daemon;

        public InterfaceWeb(ReplicationDaemon Daemon) : base("Réplicateur", Daemon.Logs)
        {
            _Daemon = Daemon;
        }

        public override void OnRequest(HttpResponse response)
        {
            if (response.Request.URI.AbsolutePath != "/ijournaux")
                return;
            var query = response.Request.QueryData;
            List<string> where = new List<string>();
            // Text values are quoted, with apostrophes doubled by AddSlash. dateid must be exactly
            // yyyy-MM-dd and nurid must be an integer, otherwise ParseExact or Convert.ToInt32
            // throws before any query runs.
            if (!string.IsNullOrEmpty(query["processid"]))
                where.Add(string.Format("processid = '{0}'", StringSQL.AddSlash(query["processid"])));
            if (!string.IsNullOrEmpty(query["journalid"]))
                where.Add(string.Format("journalid = '{0}'", StringSQL.AddSlash(query["journalid"])));
            if (!string.IsNullOrEmpty(query["dateid"]))
                where.Add(string.Format("date::date = '{0}'", StringSQL.FormatSQLDate(DateTime.ParseExact(query["dateid"], "yyyy-MM-dd", null))));
            if (!string.IsNullOrEmpty(query["nurid"]))
                where.Add(string.Format("nurid = {0}", Convert.ToInt32(query["nurid"])));
            StringBuilder page = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Journaux d'application</title></head><body><h1>Journaux d'application</h1><table>");
            // For example, processid=a&nurid=3 gives "WHERE processid = 'a' AND nurid = 3". With
            // no parameters the WHERE clause is left out and the first 5000 rows of the whole
            // table are listed.
            new SQLDirectReader(_Daemon.Pool, "SELECT date, niveau, journalid, message FROM journaux" + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "") + " ORDER BY no_journaux LIMIT 5000")
                .OnData((reader, result) =>
                {
                    // The callback reads every row in one loop, so the whole page is built in
                    // memory before anything is written.
                    while (result.DataReader.Read())
                        page.AppendFormat("<tr><td>{0:yyyy-MM-dd HH:mm:ss}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>", result.DataReader.GetDateTime(0),
                            (logger.LogLevel)result.DataReader.GetInt32(1), WebUtility.HtmlEncode(result.DataReader.GetString(2)), WebUtility.HtmlEncode(result.DataReader.GetString(3)));
                }).Execute(new ProgressTraitment(_Daemon.Logs));
            // The content type is set before Write sends the body.
            response.ContentType = "text/html; charset=utf-8";
            response.Write(page.Append("</table></body></html>").ToString());
        }
    }
}
