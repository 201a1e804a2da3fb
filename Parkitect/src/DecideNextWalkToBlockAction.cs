/*
 * Chooses the block a wandering person steps onto next and writes it into the data context. run
 * sorts each block connected to the current one into a bucket: forward normal, forward prohibited,
 * forward interesting, or behind (major or minor backtrack). It then picks an interesting block
 * first, then pickWanderBlock's choice, then a backtrack block, and otherwise stays put. A
 * two-slot blacklist, kept between runs, marks blocks alongside the route after a turn so that
 * later runs count them as backtracking.
 */
using System;
using UnityEngine;
using BehaviourTree;
using Random = UnityEngine.Random;

public class DecideNextWalkToBlockAction : BehaviourTree.Node
{
	Person person;
	private string outBlock;

	/// <summary>
	/// Scratch buffers reused every run; only the first count entries of each are valid for that
	/// run.
	/// </summary>
	private Block[] possibleNormalBlocks = new Block[3];
	private Block[] possibleInterestingBlocks = new Block[3];
	private Block[] possibleProhibitedBlocks = new Block[3];

	/// <summary>
	/// Survives between runs and is rewritten only by the blacklist step at the end of run.
	/// </summary>
	private Block[] blackList = new Block[2];

	/// <summary>
	/// When set, run fails instead of keeping the person on the current block.
	/// </summary>
	private bool failIfNoBlockFound;

	public DecideNextWalkToBlockAction(string outBlock)
	{
		this.outBlock = outBlock;
	}
	
	/// <summary>
	/// Returns this so the setting can be chained onto the constructor.
	/// </summary>
	public DecideNextWalkToBlockAction setFailIfNoBlockFound(bool failIfNoBlockFound)
	{
		this.failIfNoBlockFound = failIfNoBlockFound;
		return this;
	}

	public override void initialize(DataContext dataContext)
	{
		person = dataContext.person;
	}
	
	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		Block nextBlock = null;
		Block majorBacktrackBlock = null;
		Block minorBacktrackBlock = null;

		if (person.currentBlock == null) {
			return Node.Result.FAILED;
		}

		int normalBlocksCount = 0;
		int interestingBlocksCount = 0;
		int prohibitedBlocksCount = 0;

		// The default is the walking direction. When a previous block exists, the horizontal unit
		// vector from the previous block's centre to the current one's is used instead.
		Vector3 forwardTileDirection = person.walkingDirection;
		if (person.previousBlock != null) {
			forwardTileDirection = person.currentBlock.centerPosition - person.previousBlock.centerPosition;
			forwardTileDirection.y = 0;
			forwardTileDirection.Normalize();
		}

		foreach (var block in person.currentBlock.getConnected()) {
			var connectedBlock = block.block;
			var isBackTracking = false;

			var canWander = person.canWanderOnto(person.currentBlock, connectedBlock);
			var shouldAvoid = person.shouldAvoidSteppingOnto(person.currentBlock, connectedBlock);
			// A block counts as backtracking if it cannot be wandered onto, should be avoided, or
			// is in either blacklist slot.
			if (!canWander || shouldAvoid || blackList[0] == connectedBlock || blackList [1] == connectedBlock) {
				isBackTracking = true;
			}
			
			Vector3 moveDirection = connectedBlock.centerPosition - person.currentBlock.centerPosition;
			moveDirection.y = 0;
			moveDirection.Normalize();
			// A dot below -0.5 means more than 120 degrees off forward. A block straight behind
			// gives -1; a block to the side gives 0 and so counts as forward.
			var isDirectionAgainstForward = Vector3.Dot(forwardTileDirection, moveDirection) < -0.5f;
			if (isDirectionAgainstForward) {
				// Only wanderable blocks behind the person can become backtrack options. A clean
				// one is major; an avoided or blacklisted one is minor, and the last one seen
				// wins.
				if (canWander) {
					if (!isBackTracking) {
						majorBacktrackBlock = connectedBlock;
					} else {
						minorBacktrackBlock = connectedBlock;
					}
				}
			} else {
				if (canWander) {
					if (!shouldAvoid) {
						// Forward blacklisted blocks go into the prohibited list. Others fill the
						// normal list, up to its three slots.
						if (isBackTracking) {
							possibleProhibitedBlocks[prohibitedBlocksCount] = connectedBlock;
							prohibitedBlocksCount++;
						} else if (normalBlocksCount < possibleNormalBlocks.Length) {
							possibleNormalBlocks[normalBlocksCount] = connectedBlock;
							normalBlocksCount++;
						}
					}
				} else if (connectedBlock.canBeSteppedOn(person.currentBlock, person)) {
					float interest = 0f;
					var behaviours = person.getBehaviours();
					for (var i = 0; i < behaviours.Count; i++) {
						var behaviour = behaviours[i];
						if (behaviour is WalkToInterestCalculator) {
							var additionalInterest = (behaviour as WalkToInterestCalculator).calculateInterest(connectedBlock, person);
							if (additionalInterest > interest) {
								interest = additionalInterest;
							}
						}
					}

					if (interest > 0f) {
						if (RandomGenerator.value < interest) {
							possibleInterestingBlocks[interestingBlocksCount] = connectedBlock;
							interestingBlocksCount++;
						}
					}
				}
			}
		}

		// With no normal forward block and no clean backtrack, prohibited blocks become candidates
		// and the minor backtrack is the fallback. With a clean backtrack, that block is used.
		if (normalBlocksCount <= 0 && nextBlock == null) {
			if (majorBacktrackBlock == null) {
				// find exit way
				for (var i = 0; i < prohibitedBlocksCount; i++) {
					possibleNormalBlocks[i] = possibleProhibitedBlocks[i];
				}
				normalBlocksCount = prohibitedBlocksCount;

				nextBlock = minorBacktrackBlock;
			} else {
				// backtrack as there is no other possibility
				nextBlock = majorBacktrackBlock;
			}
		}

		// A random interesting block overrides any fallback chosen above.
		if (interestingBlocksCount > 0) {
			nextBlock = possibleInterestingBlocks[RandomGenerator.Range(0, interestingBlocksCount)];
		} else {
			if (normalBlocksCount <= 0) {
				for (int i = 0; i < prohibitedBlocksCount; i++) {
					var prohibitedBlock = possibleProhibitedBlocks[i];
					// A prohibited block is added past an already chosen backtrack block only if
					// canWanderOnto still allows it.
					if (nextBlock == null || person.canWanderOnto(person.currentBlock, prohibitedBlock)) {
						possibleNormalBlocks[normalBlocksCount] = prohibitedBlock;
						normalBlocksCount++;
					}
				}
			}
			
			var pickedBlock = person.pickWanderBlock(possibleNormalBlocks, normalBlocksCount, possibleProhibitedBlocks, prohibitedBlocksCount);
			// A null pick leaves the backtrack fallback in place.
			if (pickedBlock != null) {
				nextBlock = pickedBlock;
			}
		}

		if (nextBlock == null) {
			if (failIfNoBlockFound) {
				return Node.Result.FAILED;
			}

			if (person.currentBlock != null) {
				// just stay where we are and wait for a new chance
				nextBlock = person.currentBlock;
				
				// An employee who is stuck inside a zone with more than one land patch, on a block
				// that still has connections, voices a complaint. The cooldown of 60 * 10 keeps
				// that thought from repeating every run.
				if (person is Employee) {
					var employee = person as Employee;
					if (employee.assignedToZone != null) {
						if (employee.assignedToZone.getLandPatchesCount() > 1) {
							if (employee.assignedToZone.contains(nextBlock.centerPosition)) {
								if (!person.hasCooldownOn(Person.COOLDOWN_BLOCKED_BY_ZONE_THOUGHT)) {
									// this person might be blocked by the zone
									if (nextBlock.getConnected().Length > 0) {
										person.think(new Thought(I18N.GetString("The zone I'm assigned to doesn't allow me to go anywhere!"), Thought.Emotion.INFO, null));
										person.setCooldownOn(Person.COOLDOWN_BLOCKED_BY_ZONE_THOUGHT, 60 * 10);
									}
								}
							}
						}
					}
				}
			}
			else if(person.previousBlock != null && person.canWanderOnto(null, person.previousBlock))
			{
				nextBlock = person.previousBlock;
			}
		}

		// calculate backtrack blacklist
		if (person.previousBlock != null) {
			// This is the dot product of the incoming and outgoing tile steps. Going straight
			// gives a positive value and a turn gives 0, so the blacklist is rebuilt. A reversal
			// gives a negative value and only clears it.
			var dot = TileVector3.Dot (person.previousBlock.tilePosition - person.currentBlock.tilePosition, person.currentBlock.tilePosition - nextBlock.tilePosition);
			if (Mathf.Abs (dot) < 1) {
				blackList [0] = null;
				blackList [1] = null;
				Vector3 direction = forwardTileDirection;
				if (Mathf.Abs (direction.x) > Mathf.Abs (direction.z)) {
					direction.x = Mathf.Sign (direction.x);
					direction.z = 0;
				} else {
					direction.x = 0;
					direction.z = Mathf.Sign (direction.z);
				}
				Vector3 wayDirection = nextBlock.tilePosition - person.currentBlock.tilePosition;
				// The blacklist holds up to two blocks. They are reached from the previous block
				// by stepping along the new direction, each connected to the one before it.
				Block backtrackSecondBlock = GameController.Instance.park.blockData.getBlock (person.previousBlock.centerPosition + wayDirection);
				if (backtrackSecondBlock != null && person.previousBlock.isConnectedTo (backtrackSecondBlock)) {
					blackList [0] = backtrackSecondBlock;
					Block backtrackThirdBlock = GameController.Instance.park.blockData.getBlock (backtrackSecondBlock.centerPosition + wayDirection);
					if (backtrackThirdBlock != null && backtrackSecondBlock.isConnectedTo (backtrackThirdBlock)) {
						blackList [1] = backtrackThirdBlock;
					}
				}
			} else if (dot < 0) {
				blackList [0] = null;
				blackList [1] = null;
			}
		}

		dataContext.set(outBlock, nextBlock);

		return Node.Result.SUCCESS;
	}
}
