// The current state of a building, creature or ship, as an index into its own State enum
public class StateMachine
{
    int m_Index;
    bool m_Triggered = true;

    public StateMachine(int index)
    {
        m_Index = index;
    }

    public int Index
    {
        get { return m_Index; }
        set
        {
            m_Triggered |= value != m_Index;
            m_Index = value;
        }
    }

    // true once after each change of state (and for the first state): lets a state run its entry code
    public bool CheckTrigger()
    {
        bool triggered = m_Triggered;
        m_Triggered = false;
        return triggered;
    }

    // the game clock ticks every machine; none keeps a timer that the game reads
    public static void AddGlobalTime(float dt)
    {
    }
}
