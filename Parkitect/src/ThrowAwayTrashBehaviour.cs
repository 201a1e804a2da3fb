/*
 * Gets rid of carried trash on a path tile. onReachNewBlock decides whether to switch in, and
 * Initialize picks an empty trash bin on the tile if there is one. tick then either walks to that
 * bin and throws all trash in, or, without a bin, tosses only the trash carried too long. Either
 * way the person then returns to RoamingBehaviour.
 */
using UnityEngine;

public class ThrowAwayTrashBehaviour : PersonBehaviour, OnReachNewBlockListener
{
    private TrashBin trashBin;

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);
        if (person.currentBlock is Path)
        {
            Path path = (Path)person.currentBlock;
            if (path.hasTrashBins())
            {
                // The bin may still be null when every bin on the tile is full, which sends tick
                // down the tossing branch.
                this.trashBin = path.getEmptyTrashBin();
            }
        }
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();
        this.trashBin = null;
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        // Returns on each tick until the person is within 0.4 of the bin.
        if (this.trashBin != null
            && !person.walkedToOnCurrentBlock(this.trashBin.cachedTransform.position, 0.4f))
        {
            return;
        }

        if (this.trashBin != null)
        {
            ExecuteOnMainThread.add<ActionThrowAllTrashIntoBin>().set(person, this.trashBin);
        }
        else
        {
            bool wasTrashTossedOut = false;
            foreach (Trash trash in person.getFromInventory<Trash>())
            {
                if (trash.hasBeenCarriedForTooLong(person))
                {
                    ExecuteOnMainThread.add<ActionTossItem>().set(person, trash);
                    wasTrashTossedOut = true;
                }
            }

            // Only persons tidier than the litterer threshold complain after littering.
            if (wasTrashTossedOut && person.Tidiness > Person.tidinessThresholdLitterer)
            {
                person.think(new Thought(I18N.GetString("There are no trash bins around here!"), Thought.Emotion.SAD));
            }
        }

        person.instantlyChangeBehaviour<RoamingBehaviour>();
    }

    public void onReachNewBlock(Person person)
    {
        if (person.currentBlock is Path && person.doesCarryTrash())
        {
            // Guests outside the IN_PARK visiting state keep their trash.
            if (person is Guest && (person as Guest).visitingState != Guest.VisitingState.IN_PARK)
            {
                return;
            }

            Path path = (Path)person.currentBlock;
            // For example, a tidy person with fresh trash and only full bins on the tile keeps it.
            // Once any item has been carried too long they switch in regardless, and with no empty
            // bin they toss it. Persons at or below the litterer threshold switch in whenever the
            // tile has bins.
            bool carryleggy = false;
            foreach (Trash trash in person.getFromInventory<Trash>())
            {
                if (trash.hasBeenCarriedForTooLong(person))
                {
                    carryleggy = true;
                    break;
                }
            }

            // default behaviour: if there are no trash bins or the tile is full, we keep the trash for a bit.
            if (!carryleggy && (!path.hasTrashBins() || (person.Tidiness > Person.tidinessThresholdLitterer && path.getEmptyTrashBin() == null)))
            {
                return;
            }

            person.instantlyChangeBehaviour<ThrowAwayTrashBehaviour>();
        }
    }

    public override string getDescription()
    {
        return I18N.GetString("Throwing away trash");
    }
}
