/*
 * Builds a Russian potion name and a flavour description from a PotionState by drawing words from
 * fixed lists. The draws use a System.Random seeded from the state's fields plus an optional seed
 * string, so the same inputs reproduce the same text. GenerateName and GenerateDescription each
 * clamp the state, make their own generator, pick one word or line per present trait in a fixed
 * order and join them. The order of Pick calls matters: each draw advances the generator, so a
 * skipped trait changes which words later traits receive. GetBaseValue is a thin price lookup on
 * the same state.
 */
using System;
using System.Text;
using UnityEngine;

public static class PotionNameGenerator
{
    public static string GenerateName(PotionState state, string seed = "")
    {
        // PotionState is a struct passed by value, so this clamping changes only the local copy.
        // The caller's state keeps any out-of-range values, while the word selectors below see the
        // clamped ones.
        state.ClampValues();

        System.Random random = CreateRandom(state, seed);

        // A sanctity word is always drawn, falling back to the neutral list at 0, so every name
        // starts with an adjective.
        string sanctityWord = Pick(GetSanctityWords(state), random);
        // A trait at its zero value adds no word and uses no random draw. For example, toxicity 0
        // leaves the next draw to rarity, so the noun can differ between two states that differ
        // only in toxicity.
        string toxicityWord = state.toxicity > 0
            ? Pick(GetToxicityWords(state), random)
            : string.Empty;

        string rarityWord = state.rarity > 0
            ? Pick(GetRarityWords(state), random)
            : string.Empty;

        // Energy is tested with != 0 because it ranges from -1 to 1 and both signs produce a word,
        // sleepy or energetic.
        string energyWord = state.energy != 0
            ? Pick(GetEnergyWords(state), random)
            : string.Empty;

        // The noun is drawn last, after all adjectives. Traced example: sanctity 1, toxicity 0,
        // rarity 2 and energy -1 give a sacred adjective, an epic adjective, a sleepy adjective
        // and then the noun, four words separated by single spaces.
        string noun = Pick(nouns, random);

        StringBuilder builder = new StringBuilder();

        // Words are appended in a fixed order. Empty strings from absent traits are dropped by
        // AppendWord, so no double spaces appear.
        AppendWord(builder, sanctityWord);
        AppendWord(builder, toxicityWord);
        AppendWord(builder, rarityWord);
        AppendWord(builder, energyWord);
        AppendWord(builder, noun);

        return builder.ToString();
    }

    public static string GenerateDescription(PotionState state, string seed = "")
    {
        state.ClampValues();

        // The suffix means the seed is never blank, so its hash is always mixed in. The
        // description therefore uses a different random sequence from the name, even when the seed
        // is empty.
        System.Random random = CreateRandom(state, seed + "_description");

        StringBuilder builder = new StringBuilder();

        // The first block is the plain trait summary, one trait per line.
        builder.AppendLine(state.GetShortDescription());

        // The two necromancer lines are drawn in this order and before the overload line, so
        // toggling necromancerSafe also changes which overload line is picked.
        if (state.necromancerSafe)
        {
            builder.AppendLine();
            builder.AppendLine(Pick(necromancerLines, random));
            builder.AppendLine(Pick(livingWarningLines, random));
        }

        if (state.wasOverloaded)
        {
            builder.AppendLine();
            builder.AppendLine(Pick(overloadLines, random));
        }

        // TrimEnd strips the line break left by the last AppendLine.
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// The base value is 1 plus rarity after clamping. For example, rarity 2 gives 3, and rarity 7
    /// is clamped to 3 and gives 4.
    /// </summary>
    public static int GetBaseValue(PotionState state)
    {
        state.ClampValues();
        return state.GetBaseBottleValue();
    }

    private static string[] GetSanctityWords(PotionState state)
    {
        if (state.sanctity > 0)
        {
            return sacredAdjectives;
        }

        if (state.sanctity < 0)
        {
            return cursedAdjectives;
        }

        return neutralAdjectives;
    }

    /// <summary>
    /// This is only reached when toxicity &gt; 0, so the final return covers level 1. After
    /// clamping, &gt;= 3 and == 3 are the same case.
    /// </summary>
    private static string[] GetToxicityWords(PotionState state)
    {
        if (state.toxicity >= 3)
        {
            return poison3Adjectives;
        }

        if (state.toxicity == 2)
        {
            return poison2Adjectives;
        }

        return poison1Adjectives;
    }

    private static string[] GetRarityWords(PotionState state)
    {
        if (state.rarity >= 3)
        {
            return legendaryAdjectives;
        }

        if (state.rarity == 2)
        {
            return epicAdjectives;
        }

        return rareAdjectives;
    }

    /// <summary>
    /// This is only reached when energy != 0, so any non-positive value here means -1.
    /// </summary>
    private static string[] GetEnergyWords(PotionState state)
    {
        if (state.energy > 0)
        {
            return energyAdjectives;
        }

        return sleepyAdjectives;
    }

    /// <summary>
    /// Inserts one space before each word except the first, and ignores null, empty or
    /// whitespace-only words.
    /// </summary>
    private static void AppendWord(StringBuilder builder, string word)
    {
        if (string.IsNullOrWhiteSpace(word))
        {
            return;
        }

        if (builder.Length > 0)
        {
            builder.Append(' ');
        }

        builder.Append(word);
    }

    /// <summary>
    /// Returns an empty string for a null or empty list, which AppendWord then skips. Next's upper
    /// bound is exclusive, so the index stays within 0..Length-1.
    /// </summary>
    private static string Pick(string[] values, System.Random random)
    {
        if (values == null || values.Length == 0)
        {
            return string.Empty;
        }

        int index = random.Next(0, values.Length);
        return values[index];
    }

    /// <summary>
    /// Folds the six gameplay fields into one seed with the multiply-by-31 pattern. Color, power,
    /// muddiness and effect are not included, so states differing only in those produce the same
    /// text.
    /// </summary>
    private static System.Random CreateRandom(PotionState state, string seed)
    {
        int hash = 17;

        hash = hash * 31 + state.sanctity;
        hash = hash * 31 + state.toxicity;
        hash = hash * 31 + state.rarity;
        hash = hash * 31 + (state.necromancerSafe ? 1 : 0);
        hash = hash * 31 + state.energy;
        hash = hash * 31 + (state.wasOverloaded ? 1 : 0);

        // A null, empty or whitespace-only seed is ignored, so "" and "  " yield the same
        // generator. .NET does not guarantee that string.GetHashCode is stable across processes,
        // so reproducibility is only assured within one run.
        if (!string.IsNullOrWhiteSpace(seed))
        {
            hash = hash * 31 + seed.GetHashCode();
        }

        return new System.Random(hash);
    }

    /// <summary>
    /// The chosen list depends only on the trait level, not on list length; lists can be any size,
    /// and an empty one yields no word.
    /// </summary>
    private static readonly string[] neutralAdjectives =
    {
        "сомнительная",
        "домашняя",
        "ремесленная",
        "слегка незаконная",
        "пузырящаяся",
        "рыночная",
        "погребная",
        "практичная",
        "подозрительно спокойная",
        "сертифицированно неясная"
    };

    private static readonly string[] sacredAdjectives =
    {
        "крестопоходная",
        "отпевальная",
        "кадильная",
        "ладанная",
        "псалмовая",
        "иконописная",
        "нимбовая",
        "монастырская",
        "алтарная",
        "архангельская",
        "соборная",
        "праведно-пенящаяся",
        "свято-неоднозначная",
        "благословлённая с оговорками",
        "церковно-шипучая",
        "исповедальная",
        "свечная",
        "хоральная",
        "богобоязненно газированная",
        "экзорцистская"
    };

    private static readonly string[] cursedAdjectives =
    {
        "окаянная",
        "склеповая",
        "чернокнижная",
        "кладбищенская",
        "еретическая",
        "шепчущая",
        "погребальная",
        "ведьмовская",
        "могильно-нежная",
        "подвально-ритуальная",
        "богооставленная",
        "недобро булькающая",
        "судебно запрещённая",
        "проклятая",
        "дьявольски липкая",
        "полуночная",
        "покойницки ароматная",
        "тёмно-обрядовая",
        "греховно сладкая",
        "не рекомендованная священниками"
    };

    private static readonly string[] poison1Adjectives =
    {
        "кисленькая",
        "гоблинская",
        "змеиная",
        "плесневая",
        "легко-жгучая",
        "комариная",
        "подозрительно зелёная",
        "уксусная",
        "пакостная",
        "щиплющая",
        "крапивная",
        "перечная",
        "дешёво-алхимическая",
        "с привкусом предупреждения"
    };

    private static readonly string[] poison2Adjectives =
    {
        "свинцовая",
        "болотная",
        "сколопендровая",
        "противозаконная",
        "химически мстительная",
        "ядрёная",
        "ржавчинная",
        "костоломная",
        "слизневая",
        "жабья",
        "трупно-миндальная",
        "колючая изнутри",
        "зубодробительная",
        "профессионально вредная"
    };

    private static readonly string[] poison3Adjectives =
    {
        "смертоносная",
        "василисковая",
        "королевско-ядовитая",
        "абсолютно непитьевая",
        "некрасиво пузырящаяся",
        "драконье-едкая",
        "могильнокислотная",
        "вдовья",
        "палаческая",
        "запрещённая тремя гильдиями",
        "последняя в жизни",
        "пугающе компетентная",
        "растворяющая сомнения",
        "смертельно убедительная"
    };

    private static readonly string[] rareAdjectives =
    {
        "редкая",
        "коллекционная",
        "дефицитная",
        "полочная",
        "с печатью качества",
        "поштучная",
        "с подозрительной подписью",
        "почти музейная"
    };

    private static readonly string[] epicAdjectives =
    {
        "эпическая",
        "героически переоценённая",
        "гильдейская",
        "турнирная",
        "достойная витрины",
        "с гербом неизвестного барона",
        "неприлично дорогая",
        "вызывающая зависть аптекарей"
    };

    private static readonly string[] legendaryAdjectives =
    {
        "легендарная",
        "мифическая",
        "запрещённая в трёх королевствах",
        "единственная в своём роде",
        "подписанная неизвестным святым",
        "нумерованная",
        "королевско-скандальная",
        "из частной коллекции подозрительного архимага",
        "за которую уже дрались",
        "пугающе престижная"
    };

    private static readonly string[] energyAdjectives =
    {
        "кофеиновая",
        "бодрящая",
        "утренняя",
        "нервно-весёлая",
        "петушиная",
        "вскакивательная",
        "не дающая моргать",
        "разгоняющая сердце",
        "срывающая башню",
        "боевито-тонизирующая",
        "заставляющая спорить с мебелью",
        "галопирующая",
        "слишком рабочая",
        "неприлично деятельная"
    };

    private static readonly string[] sleepyAdjectives =
    {
        "сонная",
        "дремотная",
        "зевательная",
        "подушечная",
        "колыбельная",
        "тюфячная",
        "ночнушная",
        "болотно-усыпляющая",
        "мягко-оглушающая",
        "гипнотически подозрительная",
        "снотворно-уютная",
        "сбивающая с героизма",
        "медленно моргающая",
        "укладывающая в угол"
    };

    private static readonly string[] nouns =
    {
        "микстура",
        "настойка",
        "сыворотка",
        "болтушка",
        "вытяжка",
        "шипучка",
        "водица",
        "эссенция",
        "бражка",
        "притирка",
        "дрянь",
        "жижа",
        "капель",
        "бурда",
        "алхимическая недоговорённость",
        "бутылочная неприятность",
        "питьевая авантюра",
        "жидкая рекомендация",
        "лекарственная ошибка",
        "то, что лучше не нюхать"
    };

    /// <summary>
    /// Used together with livingWarningLines in GenerateDescription, one line drawn from each.
    /// </summary>
    private static readonly string[] necromancerLines =
    {
        "Теперь подходит и для некромантов!",
        "Безопасно для нежити.",
        "Не вызывает повторной смерти.",
        "Скелеты одобряют, но без энтузиазма.",
        "Рекомендовано тем, у кого уже нет пульса.",
        "Не конфликтует с посмертной занятостью.",
        "Подходит для мёртвых специалистов широкого профиля.",
        "Некроманты говорят: «терпимо, но практично»."
    };

    private static readonly string[] livingWarningLines =
    {
        "Живым кажется слегка кладбищенской.",
        "Обычные клиенты жалуются на послевкусие семейного склепа.",
        "Для живых вкус спорный, зато мёртвые не возражают.",
        "Не рекомендуется тем, кто слишком привязан к пульсу.",
        "Живые называют это «не напитком, а административным решением»."
    };

    /// <summary>
    /// Used only when wasOverloaded is set.
    /// </summary>
    private static readonly string[] overloadLines =
    {
        "На этикетке мелко написано: «машина нервничала».",
        "Внутри слышно тихое механическое сожаление.",
        "Пахнет так, будто hex-машина хотела извиниться.",
        "Состав нестабилен, но зато с характером."
    };
}
