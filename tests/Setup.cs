using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one player with static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tavern.Tests
{
    /// <summary>
    /// A fresh player for each test: no objects, an empty preferences file, a fixed seed.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string Prefs = Path.Combine(Path.GetTempPath(), "tavern-test-" + Guid.NewGuid() + ".json");

        protected EngineTest()
        {
            Engine.Reset();
            PlayerPrefs.FilePath = Prefs;
            UnityEngine.Random.InitState(1);
        }

        public void Dispose()
        {
            // A script's exception is logged and the frame goes on; none is expected.
            Assert.Equal(0, Engine.Exceptions);
            Engine.Reset();
            File.Delete(Prefs);
        }
    }
}
