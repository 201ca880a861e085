/*
 * Defines the flag and option enumerations for scheduled tasks, and two classes that turn a
 * bitmask of schedule values into text, where bit i stands for the value low + i. Stringer writes
 * cron-style lists, stepped ranges and "*" for a full range. XmlStringMask writes one '0' or '1'
 * per value with trailing zeros trimmed, and can also parse such a string back into a mask. Both
 * throw on a mask with no bits set.
 */
namespace welratix.scheduler.device {
    using System.Text;
    using System;

    [Flags]
    public enum ExecState : int
    {
        NoAction = 0x00,
        Now = 0x01,
        OneShort = 0x02
    }

    [Flags]
    public enum OvertimeFlags : int
    {
        NoFlags       = 0x00,
        SkipNextRun   = 0x01,
        Terminate     = 0x02,
        StopOnCeases  = 0x04
    }

    /// <summary>
    /// TaskEnabled is zero, so it means no bits are set and cannot be tested with HasFlag; the
    /// other two values are separate bits.
    /// </summary>
    [Flags]
    public enum EnableState : int
    {
        TaskEnabled = 0x00,
        TaskDisabled = 0x01,
        TaskOff = 0x02
    }
    public enum WELRATIXSchedulerTimeStampType
    {
        Custom,
        Daily,
        Weekly,
        Monthly
    }

    [Flags]
    public enum SchedulerFlags : int
    {
        NoFlags = 0x00,

        DayOfMonthStar = 0x01,
        DayOfWeekStar = 0x02,
        MonthStar = 0x04,

        ExcecuteOnReboot = 0x8
    }

    [Flags]
    public enum CustomFlags : int
    {
        NoFlags = 0x00,

        SetByAdmin = 0x01,
        HideFromUser = 0x02,

        OneShot = 0x04
    }

    public enum TaskPriority
    {
        AboveNormal = 0,
        Normal = 1,
        BelowNormal = 2
    }

    public enum FileNameType
    {
        Executable,
        ZalnotorExtension
    }

    internal class Stringer
    {
        protected string    m_line = "";

        public Stringer(long mask, long low, long high)
        {
            // begin is the first value of the run being collected, prev its last value so far and
            // step the gap between its first two values; -1 means that value is not known yet.
            long    begin       = -1;
            long    prev        = -1;
            long    step        = -1;
            long    next        = -1;

            int     i;

            // Finds the lowest set bit; a zero mask leaves begin at -1 and throws.
            for (i = 0; i < 64; ++i)
            {
                if (0 != ((1L << i) & mask))
                {
                    begin = i;
                    break;
                }
            }

            if (-1 == begin)
            {
                throw new Exception("Empty mask!");
            }

            // Each later bit extends the run when its gap equals step, and otherwise closes it.
            // For bits 1,3,5,6 with low 0, the run 1,3,5 closes at 6 and the result is "1-5/2,6".
            for (++i; i < 64; ++i)
            {
                if (0 != ((1L << i) & mask))
                {
                    if (-1 != prev)
                    {
                        next = i;

                        if (next - prev != step)
                        {
                            // A run of only two values writes its first value alone and restarts
                            // at prev with next as its second value, so bits 0,2,3 write "0," and
                            // then continue with the run 2,3.
                            if (prev - begin == step)
                            {
                                m_line += (begin + low).ToString() + ",";
                                begin   = prev;
                                prev    = next;
                                next      = -1;
                                step      = prev - begin;
                            }
                            else
                            {
                                // A longer run is written as first-last/step, and next starts a
                                // new run whose second value is not yet known.
                                m_line      += (begin + low).ToString() + "-" + (prev + low).ToString() + "/" + step.ToString() + ",";
                                begin        = next;
                                next         = -1;
                                prev         = -1;
                                step         = -1;
                            }
                        }
                        else
                        {
                            prev = next;
                        }
                    }
                    else
                    {
                        prev = i;
                        step = (prev - begin);
                    }

                }

            }

            // Gives "*" only when the last run starts at bit 0, ends at high and has step 1; for
            // example, bits 0 to 6 with low 0 and high 6.
            if (begin + low != low || prev + low != high || 1 != step)
            {
                if (-1 != prev)
                {
                    // Two values are written as a comma pair rather than as a range.
                    if (prev - begin == step)
                    {
                        m_line += (begin + low).ToString() + "," + (prev + low).ToString();
                    }
                    else
                    {
                        m_line += (begin + low).ToString() + "-" + (prev + low).ToString() + "/" + step.ToString();
                    }
                }
                else
                {
                    m_line += (begin + low).ToString();

                }

            }
            else
            {
                m_line = "*";
            }
        }

        public override string ToString()
        {
            return m_line;
        }
    }

    internal class XmlStringMask
    {
        protected string    m_line  = "";
        protected long      m_mask  = 0x0000000000000000;

        public XmlStringMask(long mask, long low, long high)
        {
            m_mask      = mask;

            StringBuilder   line    = new StringBuilder();
            int             cnt     = 0;
            int             delay   = 0;
            
            // delay counts the zeros written since the last set bit. For mask 5 with low 0 and
            // high 6, the loop writes "1010000", which is trimmed to "101".
            for (int i = 0; i <= high - low; ++i)
            {
                if (0 != (((long)1 << i) & m_mask))
                {
                    line.Append(1);
                    ++cnt;
                    delay = 0;
                }
                else
                {
                    line.Append(0);
                    ++delay;
                }

            }

            if (0 == cnt)
            {
                throw new Exception("Empty mask!");
            }

            if (0 < delay)
            {
                line.Length -= delay;
            }

            m_line = (cnt != (high - low + 1)) ? line.ToString() : "*";
        }

        public XmlStringMask(string line, long low, long high)
        {

            // Sets one bit for each value from low to high, matching what the other constructor
            // writes for a full mask.
            if ("*" == line)
            {

                m_line = line;

                for (long i = low; i <= high; ++i)
                {
                    m_mask |= ((long)1 << (int)(i - low));
                }
            }
            else
            {
                if ("0" == line)
                {
                    m_line = line;
                    m_mask = 1;

                }
                else
                {
                    // The string may be shorter than the range but not longer. Any character other
                    // than '0' sets its bit, so "101" gives mask 5.
                    if ((high - low) >= (line.Length - 1))
                    {
                        m_line = line;

                        char[]  charsLine = line.ToCharArray();

                        for (int i = 0; i < line.Length; ++i)
                        {
                            if ('0' != charsLine[i])
                            {
                                m_mask |= ((long)1 << i);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"Invalid string mask ({line})");
                    }
                }
            }
        }

        public string String { get { return m_line; } }
        public long Mask { get { return m_mask; } }

    }
}
