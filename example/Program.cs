// Starts the plug-in as the loader does, builds a small world as the game does, links two
// portal planes and sends the player through. Run it in an empty folder: the plug-in's files go
// to BepInEx/config under it.
using System;
using System.IO;
using BepInEx;
using PortalPlane.Example;
using UnityEngine;

GameWorld.StartPlugin();
System.Console.WriteLine($"Fuel container key: {PortalPlane.Registration.Config.FuelContainerKey.Value}");
using var world = new GameWorld();
world.Game.RequestRespawn(0f);

TeleportWorld first = world.Place("pp_plane_vertical", new Vector3(0f, 0f, 0f), 0f, "home");
TeleportWorld second = world.Place("pp_plane_vertical", new Vector3(0f, 0f, 20f), 180f, "home");
bool linked = Loop.RunUntil(() => GameWorld.Linked(first, second), 10f);
System.Console.WriteLine($"Planes placed 20 m apart with the tag \"home\": {(linked ? "linked" : "not linked")} after {Time.time:F1} s");

world.Player.transform.position = first.transform.position;
first.Teleport(world.Player);
Loop.RunUntil(() => !world.Player.IsTeleporting(), 10f);
System.Console.WriteLine($"The player used the first plane and stands at {world.Player.transform.position}, by the second at {second.transform.position}");

string folder = Path.Combine(Paths.ConfigPath, "WelriDor", "PortalPlane");
foreach (string file in new[] { Path.Combine(Paths.ConfigPath, "WelriDor.PortalPlane.cfg"), Path.Combine(folder, "Portals.yml"), Path.Combine(folder, "Pieces.yml"), Path.Combine(folder, "Cache") })
	System.Console.WriteLine($"{(File.Exists(file) || Directory.Exists(file) ? "written" : "missing")}: {Path.GetRelativePath(Directory.GetCurrentDirectory(), file)}");
