/*
 * Static sort methods and filter word extractors that list panels take as Comparison<object> and
 * FilterWordsExtractor. Each casts the object to the type it expects and handles objects of other
 * types.
 */
using System;
using System.Collections.Generic;

namespace Parkitect.UI
{
    // The sort methods and filter word extractors that list panels share.
    public static class UIListPanelDelegates
    {
        public static int SortPeople(object x, object y)
        {
            // Objects that are not a Person cast to null and so sort after people.
            return sortByName(x as Person, y as Person);
        }

        public static int SortBuildableObjects(object x, object y)
        {
            return sortByName(x as BuildableObject, y as BuildableObject);
        }

        // by name, alphabetically; objects of another kind go last
        private static int sortByName(SerializedMonoBehaviour a, SerializedMonoBehaviour b)
        {
            if (a == null)
            {
                return 1;
            }

            if (b == null)
            {
                return -1;
            }

            // Culture-aware and case-insensitive, so "bumper cars" sorts before "Carousel".
            return string.Compare(a.getName(), b.getName(), StringComparison.CurrentCultureIgnoreCase);
        }

        public static IEnumerable<string> FilterWordsSerializedMonoBehaviour(object entry)
        {
            SerializedMonoBehaviour serializedMonoBehaviour = entry as SerializedMonoBehaviour;
            if (serializedMonoBehaviour == null)
            {
                // Yielding nothing makes the object fail every filter word, so objects of other
                // types are hidden while a filter is set.
                yield break;
            }

            yield return serializedMonoBehaviour.getName();
        }

        public static IEnumerable<string> FilterWordsCustomizableNameObject(object entry)
        {
            ICustomizableName customizableName = entry as ICustomizableName;
            if (customizableName == null)
            {
                yield break;
            }

            yield return customizableName.getCustomizedName();

            // The object's name is offered as well, so a filter word can match either name.
            SerializedMonoBehaviour serializedMonoBehaviour = entry as SerializedMonoBehaviour;
            if (serializedMonoBehaviour != null)
            {
                yield return serializedMonoBehaviour.getName();
            }
        }

        public static IEnumerable<string> FilterWordsBlueprintFile(object entry)
        {
            BlueprintFile blueprintFile = entry as BlueprintFile;
            if (blueprintFile == null)
            {
                yield break;
            }

            yield return blueprintFile.getName();
            // Each category tag is offered as a word, so filtering by a tag finds the blueprints
            // that carry it.
            foreach (string categoryTag in blueprintFile.categoryTags)
            {
                yield return categoryTag;
            }
        }

        public static IEnumerable<string> FilterWordsSavegameFile(object entry)
        {
            SavegameFile savegameFile = entry as SavegameFile;
            if (savegameFile == null)
            {
                yield break;
            }

            yield return savegameFile.getName();
            if (!string.IsNullOrEmpty(savegameFile.path))
            {
                // The file name without folder and extension is offered as well;
                // "saves/park1.park" gives "park1".
                yield return System.IO.Path.GetFileNameWithoutExtension(savegameFile.path);
            }
        }
    }
}
