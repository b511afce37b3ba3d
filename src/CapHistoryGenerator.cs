/*
 * Picks a one-line story for a cap from fixed string pools, choosing the pool by serving result,
 * customer type or the requirements of an order. The runtime-state overload prefers a line already
 * stored on the customer state and otherwise falls back to the CustomerData overload.
 * GenerateForOrder checks the order variant's requirements in a fixed priority through the
 * RequirementPool helper. Every choice ends in Pick, which draws a random entry with
 * UnityEngine.Random, so repeated calls with the same input can return different lines.
 */
using System.Collections.Generic;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

public static class CapHistoryGenerator
{
    /// <summary>
    /// Result outranks customer type: a Perfect serving to an undead customer gets a perfect story,
    /// and the undead pool is reached only when the result is neither Perfect nor Bad; a null
    /// customer counts as not undead.
    /// </summary>
    public static string Generate(CustomerData customer, ServingResult result)
    {
        bool undead = customer != null && customer.IsUndeadOrNecromancer;

        string[] pool;

        if (result == ServingResult.Perfect)
            pool = perfectStories;
        else if (result == ServingResult.Bad)
            pool = badStories;
        else if (undead)
            pool = undeadStories;
        else
            pool = genericStories;

        return Pick(pool);
    }


    /// <summary>
    /// A Bad result wins over any stored line, so a bad serving always gets a bad story even when
    /// the order carried its own; any other result, Perfect included, returns the stored line if it
    /// is not blank.
    /// </summary>
    public static string Generate(CustomerRuntimeState customerState, ServingResult result)
    {
        if (result == ServingResult.Bad)
            return Pick(badStories);

        // Если заказ был построен с этой историей, используем её для
        // крышки. Иначе запасной вариант — общий словарь по типу клиента
        // и качеству.
        if (customerState != null && !string.IsNullOrWhiteSpace(customerState.generatedCapHistoryLine))
            return customerState.generatedCapHistoryLine;

        // A null state passes a null customer, which gives a perfect story for Perfect and a
        // generic one for the remaining non-bad results.
        return Generate(customerState != null ? customerState.data : null, result);
    }

    /// <summary>
    /// The checks run in priority order and the first match wins: undead customer, any
    /// NecromancerSafe requirement, sanctity 1, sanctity -1, toxicity of at least 1, energy 1,
    /// energy -1, then generic. For example a variant asking for Sanctity 1 and Toxicity 2 gets a
    /// sacred story because sanctity is tested before toxicity.
    /// </summary>
    public static string GenerateForOrder(CustomerData customer, CustomerOrderVariant variant)
    {
        if (customer != null && customer.IsUndeadOrNecromancer)
            return Pick(undeadStories);

        if (variant == null)
            return Pick(genericStories);

        // The previous check ensures the variant is not null here, which the helper relies on when
        // it reads the requirement lists.
        RequirementPool pool = new RequirementPool(variant);

        // This check also looks at disliked requirements, so an order that dislikes
        // NecromancerSafe potions still gets an undead story.
        if (pool.HasRequirement(OrderRequirementType.NecromancerSafe))
            return Pick(undeadStories);

        if (pool.HasRequirementValue(OrderRequirementType.Sanctity, 1))
            return Pick(sacredStories);

        if (pool.HasRequirementValue(OrderRequirementType.Sanctity, -1))
            return Pick(cursedStories);

        if (pool.HasRequirementAtLeast(OrderRequirementType.Toxicity, 1))
            return Pick(toxicStories);

        if (pool.HasRequirementValue(OrderRequirementType.Energy, 1))
            return Pick(energyStories);

        if (pool.HasRequirementValue(OrderRequirementType.Energy, -1))
            return Pick(sleepyStories);

        return Pick(genericStories);
    }

    /// <summary>
    /// A null or empty pool falls back to the generic stories; the int overload of Random.Range
    /// excludes its upper bound, so the index runs from 0 to Length - 1.
    /// </summary>
    private static string Pick(string[] pool)
    {
        if (pool == null || pool.Length == 0)
            pool = genericStories;

        int index = Random.Range(0, pool.Length);
        return pool[index];
    }

    /// <summary>
    /// Each pool is read only through Pick, so adding or removing lines changes only the odds of
    /// each line being chosen.
    /// </summary>
    private static readonly string[] genericStories =
    {
        "Участвовала в набеге на деревню монахов-эксгибиционистов.",
        "Была выпита перед экзаменом на лицензию некроманта.",
        "Помогла барду не спать трое суток и испортить всем концерт.",
        "Сопровождала ограбление монастырской сыроварни.",
        "Усыпила инквизитора прямо во время обвинительной речи.",
        "Была признана уликой, но съедена свидетелем.",
        "Разбудила болотного великана за семь лет до будильника.",
        "Попала на свадьбу вампира и вызвала спор о наследстве.",
        "Была последней вещью, которую помнил очень уверенный варвар.",
        "Пахла святостью, но вела себя как преступление.",
        "Была открыта зубами, несмотря на три предупреждения гильдии.",
        "Служила тостом за здоровье человека, которого уже не было.",
        "Пережила дуэль, поминки и один неудачный сеанс предсказания.",
        "Оказалась в кармане у героя, который уверял, что всё под контролем.",
        "Была предъявлена как доказательство, что ведьма старалась.",
        "Участвовала в переговорах с крысиной знатью.",
        "Была выпита на спор и выиграла спор.",
        "Попала в отчёт городской стражи как «маленький металлический свидетель»."
    };

    private static readonly string[] undeadStories =
    {
        "Была подана на корпоративе некромантов и пережила всех гостей примерно одинаково.",
        "Сделала скелета бодрее, хотя никто не понял, по каким признакам.",
        "Помогла личу пережить тяжёлый понедельник длиной в три века.",
        "Была выпита существом без желудка, но с большими ожиданиями.",
        "Получила одобрительный кивок от человека, которому отваливаться уже было нечему.",
        "Участвовала в реанимации вечеринки, буквально.",
        "Была признана безопасной для нежити и морально опасной для живых.",
        "Прошла проверку санитарной комиссии склепа с формулировкой «ну, хуже уже не будет»."
    };

    private static readonly string[] badStories =
    {
        "Осталась в памяти клиента как причина больше читать этикетки.",
        "Стала частью жалобы, написанной дрожащим почерком.",
        "Научила клиента фразе: «а можно было не это?»",
        "Была возвращена взглядом, полным юридических перспектив.",
        "Попала в историю как напиток, после которого тишина стала громче.",
        "Вызвала неловкое молчание и небольшой пересмотр жизненных приоритетов."
    };

    private static readonly string[] perfectStories =
    {
        "Идеально подошла к ситуации, хотя сама ситуация была преступлением.",
        "Была названа «именно тем, что нужно» человеком с очень плохими планами.",
        "Стала маленькой причиной большого происшествия.",
        "Выполнила заказ так точно, что это стало подозрительно.",
        "Получила негласную благодарность и официальное отрицание.",
        "Сработала настолько хорошо, что клиент попросил ведьму никогда об этом не рассказывать."
    };

    private static readonly string[] sacredStories =
    {
        "Звенела так праведно, что у ближайшего грешника заболела совесть.",
        "Была замечена на благословении оружия, которое потом применили совершенно не по назначению.",
        "Придала клиенту уверенность человека, которому всё простили заранее.",
        "Побывала на церковном собрании и пережила его лучше большинства прихожан."
    };

    private static readonly string[] cursedStories =
    {
        "Шептала из кармана клиента, пока тот делал вид, что это нормально.",
        "Помогла заключить сделку, которую потом отрицали все участники.",
        "Оставила на столе след в форме юридической проблемы.",
        "Была выпита перед ритуалом, после которого все стали говорить тише."
    };

    private static readonly string[] toxicStories =
    {
        "Была использована как аргумент в споре с человеком, который требовал доказательств.",
        "Оставила после себя запах победы, уксуса и лёгкой уголовщины.",
        "Помогла клиенту решить проблему так, что проблема больше не отвечала.",
        "Была признана слишком выразительной для обычного пищеварения."
    };

    private static readonly string[] energyStories =
    {
        "Запустила клиента в день так резко, что день попросил перерыв.",
        "Помогла написать три письма, два завещания и одну угрозу без моргания.",
        "Была последней вещью, которую помнил очень быстрый курьер.",
        "Разогнала сердце клиента до темпа маленького барабанного соло."
    };

    private static readonly string[] sleepyStories =
    {
        "Усыпила клиента так мягко, что его кошмар тоже прилёг отдохнуть.",
        "Прервала пафосную речь на самом слове «непобедимый».",
        "Помогла пережить семейный ужин, не присутствуя на нём сознательно.",
        "Сделала клиента похожим на мешок с амбициями."
    };

    /// <summary>
    /// Holds only the variant reference and answers three questions about it: HasRequirement
    /// searches normal, perfect and disliked lists, while the value and at-least checks search only
    /// normal and perfect, so a disliked Sanctity 1 does not lead to a sacred story.
    /// </summary>
    private readonly struct RequirementPool
    {
        private readonly CustomerOrderVariant variant;

        public RequirementPool(CustomerOrderVariant variant)
        {
            this.variant = variant;
        }

        public bool HasRequirement(OrderRequirementType type)
        {
            return HasRequirementInList(variant.NormalRequirements, type) ||
                   HasRequirementInList(variant.PerfectRequirements, type) ||
                   HasRequirementInList(variant.DislikedRequirements, type);
        }

        public bool HasRequirementValue(OrderRequirementType type, int value)
        {
            return HasRequirementValueInList(variant.NormalRequirements, type, value) ||
                   HasRequirementValueInList(variant.PerfectRequirements, type, value);
        }

        public bool HasRequirementAtLeast(OrderRequirementType type, int value)
        {
            return HasRequirementAtLeastInList(variant.NormalRequirements, type, value) ||
                   HasRequirementAtLeastInList(variant.PerfectRequirements, type, value);
        }

        private bool HasRequirementInList(
            IReadOnlyList<OrderRequirement> requirements,
            OrderRequirementType type)
        {
            // A null list counts as having no requirements, and null entries inside a list are
            // skipped.
            if (requirements == null)
                return false;

            for (int i = 0; i < requirements.Count; i++)
            {
                OrderRequirement requirement = requirements[i];

                if (requirement != null && requirement.Type == type)
                    return true;
            }

            return false;
        }

        private bool HasRequirementValueInList(
            IReadOnlyList<OrderRequirement> requirements,
            OrderRequirementType type,
            int value)
        {
            if (requirements == null)
                return false;

            for (int i = 0; i < requirements.Count; i++)
            {
                OrderRequirement requirement = requirements[i];

                if (requirement == null)
                    continue;

                // Only type and IntValue are compared; the comparison kind is ignored, so an
                // AtLeast Sanctity 1 requirement matches here as well as an Equal one.
                if (
                    requirement.Type == type &&
                    requirement.IntValue == value
                )
                {
                    return true;
                }
            }

            return false;
        }

        private bool HasRequirementAtLeastInList(
            IReadOnlyList<OrderRequirement> requirements,
            OrderRequirementType type,
            int value)
        {
            if (requirements == null)
                return false;

            for (int i = 0; i < requirements.Count; i++)
            {
                OrderRequirement requirement = requirements[i];

                if (requirement == null)
                    continue;

                if (requirement.Type != type)
                    continue;

                // Only AtLeast and Equal comparisons can satisfy this check; entries of the same
                // type with another comparison kind are passed over.
                if (
                    requirement.Comparison ==
                    OrderRequirementComparison.AtLeast &&
                    requirement.IntValue >= value
                )
                {
                    return true;
                }

                // Для твёрдых параметров равенство тоже означает «не меньше».
                if (
                    requirement.Comparison ==
                    OrderRequirementComparison.Equal &&
                    requirement.IntValue >= value
                )
                {
                    return true;
                }
            }

            return false;
        }
    }
}
