// The phone that the README starts: boots TellaVan on the device stand-in (stubs/Android) with the
// data folder given (kept between starts), then takes one command a line and prints the screen
// after each: type ID TEXT, click ID, tap N, press BUTTON, allow, deny, pick FILE, cancel,
// push TITLE|BODY|URL, open URL (a notification), quit.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Device;

var app = typeof(TellaVan.Droid.Setup).Assembly;
var data = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "tellavan-phone");
var phone = Phone.Boot(app, data);
Console.Write(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    try
    {
        if (line.StartsWith("open "))
            phone = Phone.Boot(app, data, new Dictionary<string, string> { { "url", line.Substring(5).Trim() } });
        else if (line.Trim().Length > 0)
            phone.Execute(line);
    }
    catch (Exception e)
    {
        Console.WriteLine("! " + e.Message);
    }
    Console.Write(phone.Screen());
}
phone.Quit();
