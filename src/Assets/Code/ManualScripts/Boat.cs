// The water building that fishes: its recipes come from its BuildingData like any Building's
public class Boat : Building
{
}
