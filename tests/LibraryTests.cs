/*
 * Exercises the rate and throttle curves, their JSON round trip, a file-backed component and two
 * timers directly, with no menus or Host involved. Each curve is a GameObject component built
 * after Player.Reset, set through its setters and read back by sampling stick positions. The
 * storage test points Application.persistentDataPath at a temp folder and restores it afterwards.
 */
using System.IO;
using TeldaLin;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The library pieces with no caller in the game: rate and throttle curves, file storage, timers.
    public class LibraryTests
    {
        /// <summary>
        /// A component with two public fields for IFileStorage to keep. The test reads them back
        /// after a disable and enable to see them restored from store.json.
        /// </summary>
        public class Store : IFileStorage
        {
            public int laps;
            public string pilot;
        }

        [Theory]
        [InlineData(Rate.RateType.Actual, 0f, 151.8f, 590f)]
        [InlineData(Rate.RateType.Betaflight, 0.2f, 149.25f, 586.46f)]
        public void RateCurveRunsFromCenterToFullDeflectionWithTheStickSign(Rate.RateType type, float center, float half, float full)
        {
            Player.Reset();
            var rate = new GameObject("rate").AddComponent<Rate>();
            rate.setRateType(type);
            // -0.5 must give the negated half value, so the curve is odd in the stick, and
            // getMaxRate must equal the value at full deflection.
            Assert.Equal(center, rate.sampleRate(0), 0.1f);
            Assert.Equal(half, rate.sampleRate(0.5f), 0.1f);
            Assert.Equal(-half, rate.sampleRate(-0.5f), 0.1f);
            Assert.Equal(full, rate.sampleRate(1), 0.1f);
            Assert.Equal(full, rate.getMaxRate(), 0.1f);
        }

        /// <summary>
        /// The first two rows differ only by expo: 0 keeps 0.25 at 0.25, while 1 moves it to 0.425.
        /// The last two rows check that the ends 0 and 1 stay fixed whatever mid and expo are.
        /// </summary>
        [Theory]
        [InlineData(0.5f, 0f, 0.25f, 0.25f)]
        [InlineData(0.5f, 1f, 0.25f, 0.425f)]
        [InlineData(0.3f, 0.5f, 0f, 0f)]
        [InlineData(0.3f, 0.5f, 1f, 1f)]
        public void ThrottleCurveKeepsItsEndsAndBendsTowardMid(float mid, float expo, float stick, float throttle)
        {
            Player.Reset();
            var curve = new GameObject("throttle").AddComponent<Throttle>();
            curve.setMid(mid);
            curve.setExpo(expo);
            Assert.Equal(throttle, curve.sampleRate(stick), 3);
        }

        [Fact]
        public void CurvesComeBackFromJson()
        {
            Player.Reset();
            var rate = new GameObject("a").AddComponent<Rate>();
            rate.setRateType(Rate.RateType.Betaflight);
            rate.setBetaflightRcRate(1.2f);
            rate.setBetaflightSRate(0.7f);
            rate.setBetaflightExpo(0.3f);
            // Both the Betaflight and the Actual parameters are set, and samples are compared
            // under each type after the round trip, so toJson must carry both sets and not only
            // the active type's.
            rate.setActualCenterRate(150);
            var rate2 = new GameObject("b").AddComponent<Rate>();
            rate2.fromJson(rate.toJson());
            Assert.Equal(rate.getMaxRate(), rate2.getMaxRate());
            Assert.Equal(rate.sampleRate(0.4f), rate2.sampleRate(0.4f));
            rate.setRateType(Rate.RateType.Actual);
            rate2.setRateType(Rate.RateType.Actual);
            Assert.Equal(rate.sampleRate(0.4f), rate2.sampleRate(0.4f));

            var throttle = new GameObject("c").AddComponent<Throttle>();
            throttle.setLimitType(Throttle.LimitType.Clip);
            throttle.setLimit(0.8f);
            throttle.setMid(0.3f);
            throttle.setExpo(0.4f);
            var throttle2 = new GameObject("d").AddComponent<Throttle>();
            throttle2.fromJson(throttle.toJson());
            Assert.Equal(Throttle.LimitType.Clip, throttle2.getLimitType());
            Assert.Equal(0.8f, throttle2.getLimit());
            Assert.Equal(throttle.sampleRate(0.4f), throttle2.sampleRate(0.4f));
        }

        [Fact]
        public void FileStorageKeepsFieldsAcrossDisableAndEnable()
        {
            Player.Reset();
            string dataPath = Application.persistentDataPath;
            // A fresh temp folder means store.json never meets an earlier run's file and never
            // stays in the real data path.
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var store = new GameObject("store").AddComponent<Store>();
                store.file = "store.json";
                store.laps = 3;
                store.pilot = "ana";
                // Disabling writes the fields out. They are then cleared, so only a read back on
                // enable can bring the lap count and pilot name back.
                store.enabled = false;
                store.laps = 0;
                store.pilot = null;
                store.enabled = true;
                Assert.Equal(3, store.laps);
                Assert.Equal("ana", store.pilot);
            }
            finally
            {
                // The store writes its file once more when it goes: before its folder does.
                Player.Reset();
                Directory.Delete(Application.persistentDataPath, true);
                Application.persistentDataPath = dataPath;
            }
        }

        // Both keep the overshoot, so the average rate holds (without it: 25 and 72).
        [Fact]
        public void TimersKeepTheirRate()
        {
            var periodic = new TeldaLin.Timer();
            var once = new TeldaLin.Timer();
            periodic.Start(0.1f, false);
            once.Start(0.1f, true);
            int fired = 0, firedOnce = 0;
            // 100 updates of 0.03 s make 3 s, so a 0.1 s period gives 30 fires; 29 is allowed for
            // float rounding in the sum. Over the same 3 s the one-shot timer must fire once.
            for (int i = 0; i < 100; i++)
            {
                if (periodic.Update(0.03f)) fired++;
                if (once.Update(0.03f)) firedOnce++;
            }
            Assert.InRange(fired, 29, 30);
            Assert.Equal(1, firedOnce);

            Player.Reset();
            Player.AddScene("Empty", () => { });
            Player.Start();
            // Player is started with an empty scene so Player.Frame has a running Player to step.
            // The limiter at 13 must let 77 or 78 of the 360 frames through.
            var limiter = new UpdateRateLimiter(13);
            int updates = 0;
            for (int i = 0; i < 360; i++)
            {
                Player.Frame();
                if (limiter.update()) updates++;
            }
            Assert.InRange(updates, 77, 78);
        }
    }
}
