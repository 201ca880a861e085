using System;
using System.Text.RegularExpressions;
using welratix.scheduler.device;

namespace welratix.task
{
	// reads one field of schedule syntax, as Stringer writes it, into a bit mask:
	// "*", "5", "1-10", "0-40/10" and comma-separated lists of these
	public class Parser
	{
		protected string m_line ;

		public Parser( string line )
		{
			m_line = line ;
		}

		// bit m stands for minute m
		public long ParseMinutes()
		{
			return Parse( MinutesMask.FirstMinute, MinutesMask.LastMinute ) ;
		}

		// bit d-1 stands for day d
		public long ParseDaysOfMonth()
		{
			return Parse( DaysOfMonthMask.FirstDayOfMonth, DaysOfMonthMask.LastDayOfMonth ) ;
		}

		// bit v-low stands for value v
		protected long Parse( int low, int high )
		{
			long mask = 0 ;

			foreach( string part in m_line.Split( ',' ) )
			{
				Match m = Regex.Match( part, @"^(?:\*|(\d+)(?:-(\d+)(?:/(\d+))?)?)$" ) ;
				if( !m.Success )
					throw new ArgumentException( String.Format( "Wrong schedule format: {0}", m_line ) ) ;

				int first = low, last = high, step = 1 ;
				if( m.Groups[ 1 ].Success )
				{
					first = last = Value( m.Groups[ 1 ].Value, low, high ) ;
					if( m.Groups[ 2 ].Success )
						last = Value( m.Groups[ 2 ].Value, first, high ) ;
					if( m.Groups[ 3 ].Success )
						step = Value( m.Groups[ 3 ].Value, 1, high - low + 1 ) ;
				} // if

				for( int v = first ; v <= last ; v += step )
					mask |= 1L << v - low ;
			} // foreach

			return mask ;
		}

		// a number from low to high
		static int Value( string text, int low, int high )
		{
			int val = int.Parse( text ) ;
			if( val < low || val > high )
				throw new ArgumentException( String.Format( "Wrong schedule format: {0} is not in {1}-{2}", text, low, high ) ) ;
			return val ;
		}
	}
}
