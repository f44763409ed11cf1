/*
 * Checks the timeline editor's model without any UI. A Timeline is built from a duration and a
 * frame rate, or from a duration and a frame count, and an LSKeysSwimline track added to it holds
 * keys looked up by frame. The tests add, select, move and remove keys on that track, including
 * moves that land on an occupied frame or go before frame 0, and check the ruler labels a
 * TimelineScale produces.
 */
using System.Reflection;
using GARTATRO.RuntimeEditor;
using Xunit;

namespace Tests.Gartatro
{
    public class TimelineTests
    {
        [Fact]
        public void KeysAreAddedSelectedMovedAndRemovedOnATrack()
        {
            // A duration of 2.5 s at 60 frames per second gives 150 frames.
            var timeline = new Timeline(2.5f, 60f);
            Assert.Equal(150u, timeline.FramesCount);
            var track = new LSKeysSwimline();
            Assert.True(timeline.AddTrack(track));

            // The key sits at frame 10, the frame GetItem looks it up by.
            var key = new LSKey(0, 10, 1f, null, null);
            Assert.True(track.AddItem(key));
            // A second key at the same frame is refused, and the first key stays in place.
            Assert.False(track.AddItem(new LSKey(0, 10, 2f, null, null)));
            Assert.Same(key, track.GetItem(10));

            Assert.True(track.SelectItem(key));
            Assert.True(track.IsSelected(10));
            Assert.Single(track.SelectedItems);

            // After removal the track is empty, yet the key can still be moved on its own.
            Assert.True(track.RemoveAnyItem(key));
            Assert.Empty(track.AllItems);

            // Moving back by 11 from frame 10 would go below frame 0 and is refused; moving
            // forward by 5 gives frame 15.
            Assert.False(track.MoveBackward(key, 11));
            Assert.True(track.MoveForward(key, 5));
            Assert.Equal(15u, key.Frame);
        }

        [Fact]
        public void ADraggedKeyIsFoundAtItsNewFrameAndDeselected()
        {
            var timeline = new Timeline(2.5f, 60f);
            var track = new LSKeysSwimline();
            timeline.AddTrack(track);
            var key = new LSKey(0, 10, 1f, null, null);
            track.AddItem(key);
            track.SelectItem(key);

            // the timeline's drag (TimelineController.OnTimelineDrag) moves the selected keys
            Assert.True(track.MoveForward(key, 5));
            // 10 + 5 - 2 = 13, and the key is still selected there.
            Assert.True(track.MoveBackward(key, 2));
            Assert.Same(key, track.GetSelectedItem(13));
            // Once the selection is cleared, the key is found among the plain items at 13, and
            // frame 10 is empty.
            timeline.ClearSelectedItems();
            Assert.Same(key, track.GetItem(13));
            Assert.False(track.HasItem(10));
        }

        [Fact]
        public void AKeyIsNotMovedOntoTheFrameOfAnother()
        {
            var timeline = new Timeline(2.5f, 60f);
            var track = new LSKeysSwimline();
            timeline.AddTrack(track);
            var dragged = new LSKey(0, 10, 1f, null, null);
            var other = new LSKey(0, 12, 2f, null, null);
            track.AddItem(dragged);
            track.AddItem(other);
            track.SelectItem(dragged);

            // 10 + 2 lands on the other key's frame 12, and 12 - 2 lands on frame 10, so both
            // moves are refused and both keys stay put.
            Assert.False(track.MoveForward(dragged, 2));
            Assert.False(track.MoveBackward(other, 2));
            timeline.ClearSelectedItems();
            Assert.Same(dragged, track.GetItem(10));
            Assert.Same(other, track.GetItem(12));
        }

        [Fact]
        public void RulerLabelsReadMinutesAndHoursOfTheirScale()
        {
            // Builds a scale whose unit and value are private, set by reflection.
            TimelineScale Scale(TimelineScale.Unit p_unit, float p_value)
            {
                var scale = new TimelineScale();
                typeof(TimelineScale).GetField("m_unit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scale, p_unit);
                typeof(TimelineScale).GetField("m_value", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scale, p_value);
                return scale;
            }

            // tick 2 of a 5 minute scale is at 10 minutes; tick 130 of a 30 s scale at 1 h 5 min
            Assert.Equal("10", Scale(TimelineScale.Unit.MINUTE, 5f).ThickText(2, true));
            // 130 ticks of 30 s is 3900 s, shown as 01:05:00.
            Assert.Equal("01:05:00", Scale(TimelineScale.Unit.SECOND, 30f).ThickText(130, true));
        }

        [Fact]
        public void ATimelineMadeFromADurationAndAFrameCountHasItsFramesPerSecond()
        {
            // 120 frames over 2 s gives 60 frames per second.
            var timeline = new Timeline(2f, 120u);
            Assert.Equal(60f, timeline.FrameRate);
        }
    }
}
