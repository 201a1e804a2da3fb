/*
 * Sends a security employee to a guest and bans them. The behaviour tree finds a block path to a
 * stored position, follows it, walks to within 0.4 of that spot and runs a ban action on the
 * guest. Initialize puts the position and the guest into the tree's data context before the tree
 * runs, and fails at once if no guest is set.
 */
using UnityEngine;

public class CatchVandalBehaviour : TreeBehaviour
{
	[SerializedReference]
	public Guest vandal;

	[Serialized]
	public Vector3 position;

	public CatchVandalBehaviour()
	{
	}

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[]
		{
			new FindBlockPathAction("vandalPosition", "path", true),
			new FollowBlockPathAction("path"),
			new WalkToPositionAction("vandalPosition", 0.4f, false),
			new BanVandalAction("vandal", 0.5f)
		});
	}

	protected override void Initialize(bool isDeserialized)
	{
		base.Initialize(isDeserialized);
		if (this.vandal == null)
		{
			this.onFailed();
		}
		else
		{
			// The shout only plays on a fresh start, so loading a saved behaviour does not replay
			// it.
			if (!isDeserialized)
			{
				if (this.person.gender == Person.Gender.MALE)
				{
					ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.securityHeyMale, this.person.cachedTransform.linkedTransform, false);
				}
				else
				{
					ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.securityHeyFemale, this.person.cachedTransform.linkedTransform, false);
				}
			}
			this.dataContext.set("vandalPosition", this.position);
			this.dataContext.set("vandal", this.vandal);
		}
	}

	public override float getMinWalkingSpeed()
	{
		// The minimum walking speed scales with experience: 0 gives 1.05, 0.5 gives 1.15 and 1
		// gives 1.25.
		return Mathf.Lerp(1.05f, 1.25f, (this.person as Employee).getNormalizedExperienceLevel());
	}

	public override string getDescription()
	{
		return I18N.GetString("Catching vandal");
	}
}
