public enum Tech { none, medkit, shield, emp, nuke, defenseTurret, godzilla, abaddon, ignis, mine, droneMedic, droneSuicide };
