// The host's part: plays Android, launches the app's MainActivity and gives a person the text
// screen on standard input and output. ITMS_API points the app at the web API.
using Android.Host;
using ITMSmobileApp.Droid;
using ITMSmobileApp.Models;
using System;

var api = Environment.GetEnvironmentVariable("ITMS_API");
if (!string.IsNullOrEmpty(api))
    ApiPath.PathURL = api;

Console.OutputEncoding = System.Text.Encoding.UTF8;
Screen.Launch(typeof(MainActivity).Assembly).Run(Console.In, Console.Out);
