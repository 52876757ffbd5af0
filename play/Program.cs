using System;

/// <summary>
/// The start: dotnet run --project play [-- --data FOLDER]. Reads one command a line until quit.
/// </summary>
public class Program{

	public static void Main(string[] Args){

		string DataFolder = Args.Length == 2 && Args[0] == "--data" ? Args[1] : "data";
		Host Player = new Host(DataFolder);
		Console.WriteLine("Ready. Commands: tap, swipe DX, press NAME, wait SECONDS, key K, background, foreground, show, quit");

		string Line;
		while((Line = Console.ReadLine()) != null && Line.Trim() != "quit") Console.Write(Player.Command(Line));

		Player.Quit();

	}

}
