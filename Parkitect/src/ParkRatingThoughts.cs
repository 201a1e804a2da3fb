/*
 * Supplies random guest remarks about cleanliness and prices. Each getter picks one entry from its
 * array with UnityEngine.Random.Range, whose integer upper bound is exclusive, so every index from
 * 0 to Length-1 can come up. The chosen line is translated through I18N.GetString at that moment,
 * while the arrays keep the untranslated source text.
 */
using System;
using UnityEngine;

/// <summary>
/// Abstract with a protected constructor, so it is never instantiated directly; all use goes
/// through the static getters.
/// </summary>
public abstract class ParkRatingThoughts {
	/// <summary>
	/// A line can be added without any other change, because the getters read Length on every call.
	/// </summary>
	private static string[] cleanParkThoughts = {
		"It's a really clean park!", //i18n
		"The park is amazingly clean.", //i18n
		"Everything is really clean.", //i18n
		"There's not much trash, it's really nice.", //i18n
		"The janitors are doing a really good job keeping everything clean.", //i18n
		"I'm really impressed how tidy this park is.", //i18n
		"One of my favorite things is how tidy everything is.", //i18n
		"Everything's neat and tidy! That's great." //i18n
	};

	private static string[] dirtyParkThoughts = {
		"The park is disgustingly dirty.", //i18n
		"Everything is super dirty, it's disgusting.", //i18n
		"There's trash everywhere!", //i18n
		"Having to wade through piles of trash is really disgusting.", //i18n
		"I didn't like how dirty everything is, there's so much trash.", //i18n
		"They really need to do something about the trash everywhere.", //i18n
		"Can't they do something about all the trash? It's a shame.", //i18n
		"This park is really filthy, urgh." //i18n
	};

	private static string[] goodPricesThoughts = {
		"You really get a lot for your money.", //i18n
		"The prices are super low.", //i18n
		"Absolutely worth the money!", //i18n
		"The prices are so low, can they even make a profit with this park?", //i18n
		"I can't believe how affordable everything is.", //i18n
		"Well, they offered a lot considering the prices.", //i18n
		"I wouldn't even mind paying a bit more!", //i18n
		"I surely would pay more for what they're offering!" //i18n
	};

	/// <summary>
	/// Eleven entries, so Range(0, 11) yields an index from 0 to 10.
	/// </summary>
	private static string[] badPricesThoughts = {
		"I'm not sure if the prices are really worth it.", //i18n
		"It might be a nice park, but the prices are horrible.", //i18n
		"What a rip-off.", //i18n
		"The prices are too damn high!", //i18n
		"The prices should really be lower.", //i18n
		"I don't think it's really worth the money.", //i18n
		"The prices are insane.", //i18n
		"Everything costs so much!", //i18n
		"I'm not satisfied with how expensive everything is.", //i18n
		"They should reconsider their prices.", //i18n
		"I'll have to save some money before I can afford my next trip..." //i18n
	};

	protected ParkRatingThoughts() {
	}

	public static string getCleanParkThought() {
		return I18N.GetString(cleanParkThoughts[UnityEngine.Random.Range(0, cleanParkThoughts.Length)]);
	}

	public static string getDirtyParkThought() {
		return I18N.GetString(dirtyParkThoughts[UnityEngine.Random.Range(0, dirtyParkThoughts.Length)]);
	}

	public static string getGoodPricesThought() {
		return I18N.GetString(goodPricesThoughts[UnityEngine.Random.Range(0, goodPricesThoughts.Length)]);
	}

	public static string getBadPricesThought() {
		return I18N.GetString(badPricesThoughts[UnityEngine.Random.Range(0, badPricesThoughts.Length)]);
	}
}
