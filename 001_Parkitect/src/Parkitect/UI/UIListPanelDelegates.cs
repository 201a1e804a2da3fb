using System;
using System.Collections.Generic;

namespace Parkitect.UI
{
    // The sort methods and filter word extractors that list panels share.
    public static class UIListPanelDelegates
    {
        // people by name, alphabetically
        public static int SortPeople(object x, object y)
        {
            Person a = x as Person;
            if (a == null)
            {
                return 1;
            }

            Person b = y as Person;
            if (b == null)
            {
                return -1;
            }

            return string.Compare(a.getName(), b.getName(), StringComparison.CurrentCultureIgnoreCase);
        }

        // buildable objects by name, alphabetically
        public static int SortBuildableObjects(object x, object y)
        {
            BuildableObject a = x as BuildableObject;
            if (a == null)
            {
                return 1;
            }

            BuildableObject b = y as BuildableObject;
            if (b == null)
            {
                return -1;
            }

            return string.Compare(a.getName(), b.getName(), StringComparison.CurrentCultureIgnoreCase);
        }

        public static IEnumerable<string> FilterWordsSerializedMonoBehaviour(object entry)
        {
            SerializedMonoBehaviour serializedMonoBehaviour = entry as SerializedMonoBehaviour;
            if (serializedMonoBehaviour == null)
            {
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
                yield return System.IO.Path.GetFileNameWithoutExtension(savegameFile.path);
            }
        }
    }
}
