/*
 * Checks ClassLib.Core's schedule, settings and rule classes with no terminal, each test in its
 * own temporary settings folder. Schedules and settings are saved and read back, then compared
 * member by member or through the types' own equality. Schedule state is stepped with time windows
 * placed relative to the clock through FromNow. Broken files must give empty results rather than
 * throw, and rule targets are checked against worked cell numbers.
 */
using System;
using System.IO;
using ClassLib.Core;
using Xunit;

namespace ClassLib.Tests
{
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// The field makes a fresh folder for each test, since xUnit creates the class anew for
        /// every test.
        /// </summary>
        private readonly TempAppData m_appData = new TempAppData();

        public void Dispose()
        {
            m_appData.Dispose();
        }

        [Fact]
        public void ScheduleSavedToFileLoadsBackEqual()
        {
            var schedule = new CScheduledTasks();
            // The night window runs from 22:00 over midnight to 02:00 and must survive the round
            // trip too.
            var first = new ScheduledStrategy(Path.Combine(CAppSettings.StrategiesFolder, "morning.str"), new TimeSpan(8, 0, 0), new TimeSpan(12, 30, 0));
            var second = new ScheduledStrategy(Path.Combine(CAppSettings.StrategiesFolder, "night.str"), new TimeSpan(22, 0, 0), new TimeSpan(2, 0, 0));
            schedule.Add(first);
            schedule.Add(second);
            string file = Path.Combine(CScheduledTasks.GetDefaultDirectory(), CScheduledTasks.GetDefaultName() + CScheduledTasks.DEFAULT_EXT);

            Assert.True(schedule.Save(file));
            var loaded = new CScheduledTasks(file);

            Assert.Equal(2, loaded.Count);
            // The loaded items are new objects, so these checks need ScheduledStrategy to compare
            // by content rather than by reference.
            Assert.Equal(first, loaded[0]);
            Assert.Equal(second, loaded[1]);
            // The name is the file name without folder and extension: night.str gives night.
            Assert.Equal("night", loaded[1].StrategyName);
            // With one schedule saved under the first default name, the next default name is
            // expected to be schedule2.
            Assert.Equal("schedule2", CScheduledTasks.GetDefaultName());
        }

        // the time of day this many minutes from now
        private static TimeSpan FromNow(int minutes)
        {
            // Adding minutes can step past either end of the day: one minute back at 00:00:30
            // gives −30 seconds.
            long ticks = (DateTime.Now.TimeOfDay + TimeSpan.FromMinutes(minutes)).Ticks;
            // The double modulo maps any tick count into one day. −30 s % day stays −30 s, adding
            // a day gives 23:59:30, and the last modulo leaves that as it is; likewise 24:01
            // becomes 00:01.
            return TimeSpan.FromTicks((ticks % TimeSpan.TicksPerDay + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay);
        }

        [Theory]
        [InlineData(-1, 60)]    // a window around the present time
        [InlineData(2, 1)]      // a window that runs over midnight, the present time in its hours after midnight
        public void ScheduleStateWalksFromWaitToStartToWaitStop(int startMinutes, int stopMinutes)
        {
            var schedule = new CScheduledTasks();
            schedule.Add(new ScheduledStrategy("a.str", FromNow(startMinutes), FromNow(stopMinutes)));

            // Each State() call moves one step, so the three calls must come in this order; even
            // with the present time inside the window, the first call gives WAIT_START.
            Assert.Equal(ENUM_RUNNIG_STATE.WAIT_START, schedule.State());
            Assert.Equal(ENUM_RUNNIG_STATE.START_TIME, schedule.State());
            Assert.Equal(ENUM_RUNNIG_STATE.WAIT_STOP, schedule.State());
            // The only strategy is the current one.
            Assert.Equal(0, schedule.CurrentStrategyIndex);
        }

        [Fact]
        public void ScheduleWithNoStartLeftTodayWaitsForTheEarliestStart()
        {
            var schedule = new CScheduledTasks();
            // Both windows ended a minute or two ago, so no start is left today; the earliest
            // start is the one added second, three minutes ago, hence index 1.
            schedule.Add(new ScheduledStrategy("later.str", FromNow(-2), FromNow(-1)));
            schedule.Add(new ScheduledStrategy("earlier.str", FromNow(-3), FromNow(-2)));

            Assert.Equal(ENUM_RUNNIG_STATE.WAIT_START, schedule.State());
            Assert.Equal(1, schedule.CurrentStrategyIndex);
        }

        [Fact]
        public void BrokenScheduleFileGivesEmptySchedule()
        {
            string file = Path.Combine(m_appData.Folder, "broken.sch");
            // The XML stops after the opening tags, so it cannot be parsed.
            File.WriteAllText(file, "<ArrayOfScheduledStrategy><ScheduledStrategy>");

            // The constructor must swallow the failure and leave the schedule empty, and an empty
            // schedule reports UNKNOWN.
            var schedule = new CScheduledTasks(file);

            Assert.Empty(schedule);
            Assert.Equal(ENUM_RUNNIG_STATE.UNKNOWN, schedule.State());
            // Load reports the failure as false and adds nothing to the existing schedule.
            Assert.False(schedule.Load(file));          // loaded again into the same schedule
            Assert.Empty(schedule);
        }

        [Fact]
        public void SettingsSavedLoadBack()
        {
            var settings = new CAppSettings();
            settings.DMMSettings.arrVisiblePairs = new[] { "EURUSD", "USDJPY" };
            // The second rule carries a third value, 7.5, which must round-trip too.
            settings.DMMSettings.arrStrategyRules = new[] { new CRule(ENUM_RULE_TYPE.Reverse2x, -3), new CRule(ENUM_RULE_TYPE.TrailingStart, 4, 7.5) };
            settings.DMMSettings.AlertBoxParams = new CAlertBoxParams { PlaySound = false, SendEmail = true };
            settings.DMMSettings.CellSizePips = 10;
            settings.DefaultOrderParams = new SDefalutOrderParams { Lots = 0.3, SLTPType = EOrderParamType.Risk, MarketSL = 2, DisableConfirmation = true };

            // Save and Load take no path: both use the default settings file.
            Assert.True(settings.Save());
            var loaded = CAppSettings.Load<CAppSettings>();

            Assert.Equal(new[] { "EURUSD", "USDJPY" }, loaded.DMMSettings.arrVisiblePairs);
            Assert.Equal(2, loaded.DMMSettings.arrStrategyRules.Length);
            // The second rule is checked through CRule's own Equals, which takes its argument by
            // ref; the first rule is checked only by its type.
            Assert.True(loaded.DMMSettings.arrStrategyRules[1].Equals(ref settings.DMMSettings.arrStrategyRules[1]));
            Assert.Equal(ENUM_RULE_TYPE.Reverse2x, loaded.DMMSettings.arrStrategyRules[0].Type);
            Assert.False(loaded.DMMSettings.AlertBoxParams.PlaySound);
            Assert.True(loaded.DMMSettings.AlertBoxParams.SendEmail);
            Assert.Equal(10, loaded.DMMSettings.CellSizePips);
            // The loaded order parameters are a separate copy, so this needs SDefalutOrderParams
            // to compare by content.
            Assert.Equal(settings.DefaultOrderParams, loaded.DefaultOrderParams);
        }

        [Fact]
        public void MissingSettingsFileGivesDefaults()
        {
            // The fresh folder holds no settings file, so Load must give the defaults rather than
            // fail.
            var loaded = CAppSettings.Load<CAppSettings>();

            Assert.Null(loaded.DMMSettings.arrVisiblePairs);
            Assert.Equal(5, loaded.DMMSettings.CellSizePips);
            Assert.True(loaded.IsBalanceGraph);
        }

        [Fact]
        public void RuleTargetsTheNearEdgeOfItsCell()
        {
            // The target is the near edge of the cell. The first cell gives 1 pip, cell 4 of 5-pip
            // cells gives (4−1)×5 = 15, and cell −3 of 10-pip cells gives −(3−1)×10 = −20.
            Assert.Equal(1, new CRule(ENUM_RULE_TYPE.Close, 1).TargetPips(5));
            Assert.Equal(15, new CRule(ENUM_RULE_TYPE.Close, 4).TargetPips(5));
            Assert.Equal(-20, new CRule(ENUM_RULE_TYPE.Half, -3).TargetPips(10));
            // The text uses the same target: R2x in cell −3 of 5-pip cells sits at −(3−1)×5 = −10
            // pips.
            Assert.Equal("R2x at -10 pips", new CRule(ENUM_RULE_TYPE.Reverse2x, -3).ToString(5));
        }
    }
}
