// The start: `dotnet run --project example [-- SCENE]`, then one command a line (see README).
using System;
using UnityEngine;

Host.Start(args.Length > 0 ? args[0] : null);
string vLine;
while (!Application.HasQuit && (vLine = Console.ReadLine()) != null)
    Host.Do(vLine);
