public static class HabitationManager
{
    // Peabs one house holds
    public const int c_OccupancyCapacity = 5;
}
