public enum VehicleType { ground, water, sky };
