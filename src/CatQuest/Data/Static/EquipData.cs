using System;
using System.Collections.Generic;
using UnityEngine;

namespace CatQuest.Data.Static
{
    /// <summary>
    /// Static equipment record, read from a CSV TextAsset with the header
    /// id,name,partType,health,attack,defense,magic,sprites (sprite names separated by ';').
    /// </summary>
    public class EquipData
    {
        // The order is the slot index of gameData.player.equipment.equipped.
        public enum PartType { Head, Body, Weapon }

        [Serializable]
        public struct Stats
        {
            public int health;
            public int attack;
            public int defense;
            public int magic;
        }

        public const string DefaultPath = "Data/CSV/equipments";

        static Dictionary<int, EquipData> database;

        public int id;
        public string name;
        public PartType partType;
        public Stats stats;
        public string[] spriteNames;

        public static void Load(string resourcesPath)
        {
            TextAsset asset = Resources.Load<TextAsset>(resourcesPath);
            var loaded = new Dictionary<int, EquipData>();
            string[] lines = asset.text.Split('\n');
            // The first line is the header.
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0) continue;

                string[] cells = line.Split(',');
                var data = new EquipData
                {
                    id = int.Parse(cells[0]),
                    name = cells[1],
                    partType = (PartType)Enum.Parse(typeof(PartType), cells[2]),
                    stats = new Stats
                    {
                        health = int.Parse(cells[3]),
                        attack = int.Parse(cells[4]),
                        defense = int.Parse(cells[5]),
                        magic = int.Parse(cells[6])
                    },
                    spriteNames = cells[7].Split(';')
                };
                loaded.Add(data.id, data);
            }
            database = loaded;
        }

        /// <summary>
        /// Null for an unknown id. Loads the default file on first use.
        /// </summary>
        public static EquipData Get(int id)
        {
            if (database == null)
            {
                Load(DefaultPath);
            }
            EquipData data;
            database.TryGetValue(id, out data);
            return data;
        }

        public string GetFirstSpriteName()
        {
            return spriteNames[0];
        }
    }
}
