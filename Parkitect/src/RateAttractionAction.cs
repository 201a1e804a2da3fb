using UnityEngine;

/// <summary>
/// After a ride the guest rates the attraction: how well it matched what they like (excitement and their intensity
/// bracket, spoilt when it made them sick) and whether it was worth its price. The rating goes into the attraction's
/// satisfaction rate and the guest may think about it.
/// </summary>
public class RateAttractionAction : BehaviourTree.Node
{
    private string inAttraction;

    public RateAttractionAction(string inAttraction)
    {
        this.inAttraction = inAttraction;
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        Person person = dataContext.person;
        Attraction attraction = dataContext.get<Attraction>(inAttraction);
        if (attraction == null)
        {
            return BehaviourTree.Node.Result.FAILED;
        }

        float intensityBracketMatch = attraction.calculateIntensityBracketMatch(person);
        // Average of excitement (clamped to 0–1) and the bracket match. For example, excitement
        // 1.4 and match 0.5 give 0.75, which is not above 0.75. Sickness halves that to 0.375.
        float contentRating = (Mathf.Clamp01(attraction.getExcitementRating()) + intensityBracketMatch) / 2f;

        bool feelsSick = person.Nausea > Person.nauseaThresholdIsSick;
        if (feelsSick)
        {
            contentRating *= 0.5f;
        }

        float priceRating = person.ratePriceStatisfaction(attraction.entranceFee, attraction.calculateValueFor(person));

        string name = attraction.getCustomizedColorizedName();
        // The sick thought takes the place of the great or not-my-thing thought.
        if (feelsSick)
        {
            person.think(new Thought(I18N.GetString("{0} made me feel sick...", name), Thought.Emotion.SICK, attraction));
        }
        else if (contentRating > 0.75f)
        {
            person.think(new Thought(I18N.GetString("{0} was great!", name), Thought.Emotion.HAPPY, attraction));
        }
        else if (contentRating < 0.25f)
        {
            person.think(new Thought(I18N.GetString("{0} wasn't really my thing.", name), Thought.Emotion.SAD, attraction));
        }

        // Price thoughts come independently of the content thought.
        if (priceRating < 0.1f)
        {
            person.think(new Thought(I18N.GetString("{0} was ridiculously expensive!", name), Thought.Emotion.ANGRY, attraction));
        }
        else if (priceRating < 0.25f)
        {
            person.think(new Thought(I18N.GetString("{0} was a bit overpriced.", name), Thought.Emotion.SAD, attraction));
        }

        // Content and price weigh equally. For example, 0.75 and 0.5 give 0.625.
        attraction.receiveRating((contentRating + priceRating) / 2f);

        return BehaviourTree.Node.Result.SUCCESS;
    }
}
