public enum TerrainType { normal, sand, snow, water };
