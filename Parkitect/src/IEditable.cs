using System.Collections.Generic;
using Parkitect.UI;

/// <summary>
/// Something the scenario editor lets the player set up (a goal or a reward): it adds the editor panels for its
/// values, each bound to the object that holds the value.
/// </summary>
public interface IEditable
{
    /// <summary>
    /// The list is filled in place, so several editables can add to one list.
    /// </summary>
    void addEditorInstances(List<UIEntry<IEditable>> editorInstances);
}
