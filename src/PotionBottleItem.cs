using System;
using UnityEngine;
using IxlaRen.HexagonalCapFactory;

[Serializable]
public class PotionBottleItem
{
    public string id;

    // Исходная крышка, из которой был разлит напиток.
    // Может быть null, если этот флакон использовался во временном тесте.
    public CapInstance sourceCap;

    public PotionState potionState;

    public string potionName;
    public string description;
    public int baseValue;

    public PotionBottleState state = PotionBottleState.WaitingInBottlingQueue;

    // null = флакон ждёт место на рельсе.
    // не null = флакон занял конкретный пронумерованный слот.
    public PotionRailSlot reservedSlot = null;

    public bool wasServed = false;

    /// <summary>
    /// Every bottle starts waiting in the bottling queue with no reserved slot and gets a fresh
    /// 32-hex-digit id, so two bottles never share an id even with the same cap.
    /// </summary>
    public PotionBottleItem(CapInstance sourceCap, PotionState potionState, string potionName, string description, int baseValue)
    {
        id = Guid.NewGuid().ToString("N");
        this.sourceCap = sourceCap;
        this.potionState = potionState;
        this.potionName = potionName;
        this.description = description;
        this.baseValue = baseValue;
        state = PotionBottleState.WaitingInBottlingQueue;
        reservedSlot = null;
        wasServed = false;

        // Constructing a bottle moves its cap onto it, so building a bottle just to inspect it
        // also changes the cap's location.
        if (sourceCap != null)
        {
            sourceCap.location = CapLocation.OnPotionBottle;
        }
    }

    // Старый временный конструктор для быстрых тестов.
    // В новых потоках лучше создавать флакон через BottlingMachine.
    public PotionBottleItem(string potionName, PotionState potionState, CapInstance sourceCap)
        : this(sourceCap, potionState, potionName, string.Empty, PotionNameGenerator.GetBaseValue(potionState))
    {
    }

    // Полная информация для панели подробностей / взаимодействия.
    // На рельсе можно показывать potionName, а полное описание — только по выбору / взаимодействию.
    public string GetFullInfoText()
    {
        return $"{potionName}\n" +
               $"Цена флакона: {baseValue}\n\n" +
               $"{description}";
    }

    public override string ToString()
    {
        return potionName;
    }
}
