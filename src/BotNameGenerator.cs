/// <summary>
/// Bot names made of a word and a title, and sometimes a number, drawn from the given random
/// source so that every client seeded alike makes the same names.
/// </summary>
public static class BotNameGenerator
{
    private static readonly string[] words =
    {
        "Iron", "Steel", "Dust", "Storm", "Rusty", "Lucky", "Grim", "Red", "Shadow", "Thunder",
        "Wild", "Silent", "Brave", "Frost", "Blaze", "Viper"
    };

    private static readonly string[] titles =
    {
        "Wolf", "Hunter", "Major", "Bear", "Rider", "Hawk", "Fang", "Baron", "Ghost", "Sarge",
        "Tiger", "Cobra", "Knight", "Falcon", "Rhino", "Jack"
    };

    public static string GetRandomName(System.Random r)
    {
        string name = words[r.Next(words.Length)] + titles[r.Next(titles.Length)];

        if (r.NextDouble() < 0.5)
            name += r.Next(1, 100).ToString();

        return name;
    }
}
