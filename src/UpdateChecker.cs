/*
 * Checks for a newer release by downloading a JSON document and comparing its published date with
 * the application's build date. When the build is older, it asks the user on the UI thread whether
 * to update. On acceptance it sets and saves UpdateOnStartup, starts an executable from the
 * application's base directory and shuts the application down. LaunchUpdateIfPending does the same
 * launch and shutdown whenever that saved flag is true. Download returns the response body, or
 * null on failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

using System.Windows.Threading;
using App.Player;
using libmpv.Extensions;
using libmpv.Json;

public sealed class UpdateChecker
{
    public UpdateChecker()
    {
    }
    public static async Task CheckForUpdatesAsync()
    {
        // The check runs on a thread-pool thread, and any exception inside it, such as a null
        // download or a missing dictionary key, ends the check without a message.
        await Task.Run(async () =>
        {
            try
            {
                string json = Download(StringResolver.Lookup(-465990962));
                var ver = JsonParser.FromJson<Dictionary<string, string>>(json);
                DateTime publishedDate = DateTime.Parse(ver[StringResolver.Lookup(-465991009)]);
                DateTime buildDate = GetBuildDate();

                // The comparison is strict, so a build date equal to the published date offers no
                // update.
                if (buildDate < publishedDate)
                    await UiDispatcher.Invoke<Task>(async () =>
                    {
                        // The prompt text is built from looked-up strings around a value taken
                        // from the downloaded dictionary.
                        UpdateResult result = await QuestionBox.AskAsync(null,
                          StringResolver.Lookup(-465991060) + ver[StringResolver.Lookup(-465991094)]
                          + StringResolver.Lookup(-465991077), StringResolver.Lookup(-465991115), QuestionButtons.YesNo);

                        // Only Yes counts as acceptance; every other result leaves
                        // settings untouched.
                        if (result == UpdateResult.Yes)
                        {
                            // The flag is saved before launching, so a later call to
                            // LaunchUpdateIfPending sees it as true.
                            MainWindow2.AppSettings.Instance.UpdateOnStartup = true;
                            MainWindow2.AppSettings.SaveConfig();
                            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringResolver.Lookup(-465991168));
                            Process.Start(path);
                            Application.Current.Shutdown();
                        }
                    }, DispatcherPriority.Send);
            }
            catch { }
        });
    }

    public static string Download(string url)
    {
        try
        {
            string text = null;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            httpWebRequest.Method = StringResolver.Lookup(-465991146);
            // Both limits are 5000 ms: one covers getting the response and the other covers each
            // read of the body.
            httpWebRequest.Timeout = 5000;
            httpWebRequest.UserAgent = StringResolver.Lookup(-465992212);
            httpWebRequest.AllowAutoRedirect = true;
            httpWebRequest.ReadWriteTimeout = 5000;
            httpWebRequest.KeepAlive = false;

            // A non-HTTP response becomes null through the as cast, and the null checks then leave
            // text as null.
            using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
            {
                if (httpWebResponse != null)
                {
                    using (Stream responseStream = httpWebResponse.GetResponseStream())
                    {
                        if (responseStream != null)
                        {
                            // The reader detects byte order marks, and disposing it also closes
                            // the response stream.
                            using (StreamReader streamReader = new StreamReader(responseStream, StringExtensions.UTF8, true, 4096, false))
                            {
                                text = streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }

            return text;
        }
        catch
        {
            // Any exception, including an error status thrown by GetResponse, returns null just
            // like an empty response.
            return null;
        }
    }
    public static void LaunchUpdateIfPending()
    {
        if (MainWindow2.AppSettings.Instance.UpdateOnStartup)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringResolver.Lookup(-465991168));
            Process.Start(path);
            Application.Current.Shutdown();
        }
    }
	private static DateTime GetBuildDate()
    {
        // The build date is parsed from a resolved string with the current culture's rules.
        return DateTime.Parse(StringResolver.Lookup(-465992265));
    }
}
