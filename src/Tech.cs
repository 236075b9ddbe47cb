public enum Tech { none, nuke, godzilla, shield, medkit, defenseTurret, emp, abaddon, ignis, mine, droneMedic, droneSuicide };
