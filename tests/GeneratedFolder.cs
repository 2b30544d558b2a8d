using System;
using System.IO;
using Xunit;

namespace Com2Dotnet.WrapperUtil.Tests
{
	///<summary>
	/// Points GeneratedAssembliesPath at a fresh folder before the generator first runs, so that no dll of an
	/// earlier run is loaded; the tests that generate run one at a time, as the generator's folder is static.
	///</summary>
	public class GeneratedFolder
	{
		/// <summary>
		/// The GUID gives each test run its own folder under the temp path.
		/// </summary>
		public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "WrapperUtilTests-" + Guid.NewGuid());

		public GeneratedFolder()
		{
			// Set in the fixture constructor, which runs before any test of the collection
			// generates.
			Environment.SetEnvironmentVariable("GeneratedAssembliesPath", Path);
		}
	}

	[CollectionDefinition("Generator", DisableParallelization = true)]
	public class GeneratorCollection : ICollectionFixture<GeneratedFolder>
	{
	}
}
