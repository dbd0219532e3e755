/*
 * Unit tests, run without booting the game, for the enum-indexed containers, the collections that
 * raise events, and the model-view controller.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Fenratro.Utility;
using Xunit;

namespace Fenratro.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// The values -1, 3 and 7 map to slots 0, 1 and 2, so slots do not follow the raw values.
        /// </summary>
        private enum Sparse { A = -1, B = 3, C = 7 }

        [Fact]
        public void EnumArrayMapsSparseMembersToSlotsAndReadsTheFirstSlotPastTheEnd()
        {
            var array = new EnumArray<Sparse, string>();
            array[Sparse.A] = "a";
            array[Sparse.C] = "c";

            Assert.Equal("c", array[2]);
            // Index 3 is one past the last slot and reads slot 0, which holds A's value.
            Assert.Equal("a", array[3]);
            Assert.Equal(new[] { Sparse.A, Sparse.B, Sparse.C }, new List<KeyValuePair<Sparse, string>>(array).ConvertAll(p => p.Key));
        }

        [Fact]
        public void EnumDictionaryHasEveryKeyAndClearsToDefaults()
        {
            var dict = new EnumDictionary<Sparse, int>();
            dict[Sparse.B] = 5;
            // Every member is a key from the start, so the unset C is found with int's default of
            // 0.
            Assert.True(dict.TryGetValue(Sparse.C, out var unset));
            Assert.Equal(0, unset);
            // Clear resets the values to their defaults rather than removing keys.
            dict.Clear();
            Assert.Equal(0, dict[Sparse.B]);
        }

        [Fact]
        public void EventBasedCollectionsRaiseTheirEvents()
        {
            var dict = new EventBasedDictionary<string, int>();
            var log = new List<string>();
            dict.ItemAdded += (k, v) => log.Add("add " + k + v);
            dict.ValueChanged += (k, old, now) => log.Add("change " + k + old + now);
            dict["a"] = 1;
            // The first write to a key raises ItemAdded; a later write raises ValueChanged with
            // the old and new values.
            dict["a"] = 2;

            var list = new EventBasedList<string>();
            list.ItemAdded += (s, e) => log.Add("list+" + string.Join("", e.Items));
            list.ItemRemoved += (s, e) => log.Add("list-" + string.Join("", e.Items));
            list.Add("x");
            // Replacing an item raises a removal of the old item, then an addition of the new one.
            list[0] = "y";
            list.RemoveAll(i => i == "y");

            var array = new EventBasedEnumArray<Sparse, int>();
            array.ValueChanged += (k, v) => log.Add("array " + k + v);
            array[Sparse.B] = 4;

            Assert.Equal(new[] { "add a1", "change a12", "list+x", "list-x", "list+y", "list-y", "array B4" }, log);
        }

        private class Model : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public string Name;
            public void Rename(string name)
            {
                Name = name;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        private class View : IView<Model>
        {
            public Controller<Model> Controller { get; set; }
            public List<string> Seen = new List<string>();
            public void UpdateView(Model model) => Seen.Add(model?.Name);
        }

        [Fact]
        public void ModelChangeRefreshesEveryViewAndAReplacedModelNoLonger()
        {
            var first = new Model { Name = "a" };
            View one = new View(), two = new View();
            // Construction gives each view the controller and shows the first model, which adds a.
            var controller = new NotifyPropertyChangedController<Model>(first, one, two);
            first.Rename("b");

            var second = new Model { Name = "c" };
            // Replacing the model pushes no update, since c never appears, and unhooks the old
            // model, so its later rename is not seen.
            controller.Model = second;
            first.Rename("ignored");
            second.Rename("d");

            Assert.Same(controller, one.Controller);
            Assert.Equal(new[] { "a", "b", "d" }, one.Seen);
            Assert.Equal(one.Seen, two.Seen);
        }
    }
}
