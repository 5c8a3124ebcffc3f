using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The game keeps its state in statics, as Unity's scripts do: tests run one at a time, in a data folder of their own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
	[ModuleInitializer]
	internal static void FreshDataFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "colorswitch-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("COLORSWITCH_DATA", dir);
	}
}
