/*
 * Base class for each page of the terrain generator window. setGenerator stores the window and the
 * shared TerrainGenerator before calling load, so load can read the generator. save writes the UI
 * back and returns whether anything changed. setInteractive locks the page's controls while
 * generation runs.
 */
using UnityEngine;

namespace Parkitect.UI {
public abstract class TerrainGeneratorStep : MonoBehaviour {

	protected TerrainGenerator generator;
	protected LandGeneratorWindow window;

	public virtual void setGenerator(LandGeneratorWindow window, TerrainGenerator generator)
	{
		this.window = window;
		this.generator = generator;
		load ();
	}

	protected abstract void load();

	public abstract bool save();

	public abstract void setInteractive (bool value);
}
}
