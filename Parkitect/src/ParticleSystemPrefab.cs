/// <summary>
/// Nine identifiers naming particle system prefabs, from death_ghost to vomit_globs.
/// </summary>
public enum ParticleSystemPrefab
{
	death_ghost,
	drowning_splashdown,
	leafy_burst,
	needly_burst,
	paint_blobs,
	plop_1tile,
	plop_ride,
	plop_small,
	vomit_globs,
}
