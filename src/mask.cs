using System;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using welratix.task;

namespace welratix.scheduler.device
{
	// abstract Mask class - internal representation of mask
	public abstract class Mask
	{
		protected long m_mask ;

		// bit mask with a bit corresponding to the val
		protected abstract long BitMask( int val ) ;

		// bit test
		public bool BitTest( int test )
		{
			// BitMask is subclass-specific, so the value passed here uses the same numbering as
			// Indices, not a raw bit number.
			return ( ( m_mask & BitMask( test ) ) != 0 ) ;
		}

		// index locator
		public int[] MaskToIndices( long mask )
		{
			int c = 0 ;

			// find the number of indices to return
			for( int i = 0 ; mask >> i > 0 ; i++ )
				c += (int)( mask >> i ) & 1 ;

			// The first pass counted the set bits, so the array is exact. Reset c so it indexes
			// the fill pass.
			int[] m = new int[ c ] ;
			c = 0 ;

			// fill indices
			for( int i = 0 ; mask >> i > 0 ; i++ )
				if( ( mask >> i & 1 ) == 1 )
					m[ c++ ] = i + Low ;

			return m ;
		}

		// mask locator
		public long IndicesToMask( int[] indices )
		{
			long val = 0 ;

			foreach( int index in indices )
				val |= 1L << index - Low ;

			return val ;
		}

		// filler
		protected static int[] FillIndices( int last,  int first )
		{
			// Note the argument order: last comes first. FillIndices(31, 1) yields 31 values, 1
			// through 31, with both ends included.
			int l = last - first ;

			int[] m = new int[ l + 1 ] ;

			for( int i = 0 ; i <= l ; i++ )
				m[ i ] = i + first ;

			return m ;
		}

		// index accessors
		public int[] Indices
		{
			get { return MaskToIndices( m_mask ) ; }
			set { m_mask = IndicesToMask( value ) ; }
		}

		// return the low order bit for the particular class
		public abstract int Low { get ; }
	} // class Mask
	//----------------------------------------------------------------------------------

	// helper class to hold a minute mask
	[ClassInterface( ClassInterfaceType.AutoDual )]
	[Guid("5807ED61-C296-46e7-8356-54D6BDE3D9C1")]
	public class MinutesMask : Mask
	{
		// hide default constructor
		private MinutesMask() {}

		public MinutesMask( string v ) : this( v, false ) {}

		// construct a new instance from a given mask
		public MinutesMask( string v , bool mask )
		{
			// When mask is true, v is the stored text form. Otherwise v goes through Parser, which
			// reads schedule syntax.
			if( mask )
				StringMask = v ;
			else
			{
				Parser p = new Parser( v ) ;
				m_mask = p.ParseMinutes() ;
			} // if
		}

		public MinutesMask( int[] indices )
		{
			Indices = indices ;
		}

		// get the mask as a string
		public string StringMask
		{
			get
			{
				XmlStringMask m = new XmlStringMask( m_mask, FirstMinute, LastMinute ) ;
				return m.String ;
			}
			set
			{
				XmlStringMask m = new XmlStringMask( value, FirstMinute, LastMinute ) ;
				m_mask = m.Mask ;
			}
		}

		// return mask as a long
		public long Mask { get { return m_mask ; } }

		// return minutes fot this mask
		public int Minute
		{
			get
			{
				// Minutes start at 0, so the bit number is the minute itself. The lowest set bit
				// is returned.
				for( int i = 0 ; i <= LastMinute ; i++ )
				{
					// first bit set wins
					if( ( ( 1L << i ) & m_mask ) != 0 )
						return i ;
				} // for

				// An empty mask has no first minute, so callers must hold at least one selected
				// bit.
				throw new ArgumentException( "Wrong schedule format: Empty minutes mask!" ) ;
			}
		}

		// return all indices
		public static int[] All
		{
			get { return FillIndices( LastMinute, FirstMinute ) ; }
		}

		// return a string (used for debugging)
		public override string ToString()
		{
			Stringer m = new Stringer( m_mask, FirstMinute, LastMinute ) ;
			return m.ToString() ;
		}

		// return the correct bitmask for a given bit
		protected override long BitMask( int val )
		{
			return 1L << val ;
		}

		// return the low order bit for the particular class
		public override int Low { get { return FirstMinute ; } }

		// convert an integer into a string
		static public string Convert( int val )
		{
			// A single value is wrapped in a one-element array and converted to the stored text
			// form.
			return Convert( new int[]{ val } ) ;
		}

		// convert an integer into a string
		static public string Convert( int[] val )
		{
			MinutesMask tm = new MinutesMask( val ) ;
			return tm.StringMask ;
		}

		// factory method - creates an object and sets mask
		// needed because constructor is hidden
		static public MinutesMask ConvertMask( long mask )
		{
			MinutesMask tm = new MinutesMask() ;
			// The raw bits are stored as given, without any range check against the first and last
			// constants.
			tm.m_mask = mask ;
			return tm ;
		}

		// constants
		public const int FirstMinute = 0;
		public const int LastMinute  = 59;
	} // class MinutesMask
	//----------------------------------------------------------------------------------

	// helper class to hold a day of month mask
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("A5CDA232-3245-41e1-8799-D51F3C7796F7")]
	public class DaysOfMonthMask : Mask
	{
		// hide default constructor
		private DaysOfMonthMask() {}

		public DaysOfMonthMask( string v ) : this( v, false ) {}

		// construct a new instance from a given mask
		public DaysOfMonthMask( string v, bool mask )
		{
			if( mask )
				StringMask = v ;
			else
			{
				Parser p = new Parser( v ) ;
				m_mask = p.ParseDaysOfMonth() ;
			} // if
		}

		public DaysOfMonthMask( int[] indices )
		{
			Indices = indices ;
		}

		// get the mask as a string
		public string StringMask
		{
			get
			{
				XmlStringMask m = new XmlStringMask( m_mask, FirstDayOfMonth, LastDayOfMonth ) ;
				return m.String ;
			}
			set
			{
				XmlStringMask m = new XmlStringMask( value, FirstDayOfMonth, LastDayOfMonth ) ;
				m_mask = m.Mask ;
			}
		}

		// return mask as a long
		public long Mask { get { return m_mask ; } }

		public int DayOfMonth
		{
			get
			{
				// The loop walks bit offsets, and the value returned adds FirstDayOfMonth. A mask
				// of 4 returns day 3.
				for( int i = 0 ; i <= ( LastDayOfMonth - FirstDayOfMonth ) ; i++ )
				{
					// first bit set wins
					if( ( ( 1L << i ) & m_mask ) != 0 )
						return i + FirstDayOfMonth ;
				} // for
				
				// An empty mask has no first day, so callers must hold at least one selected bit.
				throw new ArgumentException( "Wrong schedule format: Empty days of month mask!" ) ;
			}
		}

		// return an array of all the indices
		public static int[] All
		{
			get { return FillIndices( LastDayOfMonth, FirstDayOfMonth ) ; }
		}

		// return a string (used for debugging)
		public override string ToString()
		{
			Stringer m = new Stringer( m_mask, FirstDayOfMonth, LastDayOfMonth ) ;
			return m.ToString() ;
		}

		// return the correct bitmask for a given bit
		protected override long BitMask( int val )
		{
			// Subtraction binds tighter than the shift, so day 1 maps to bit 0. This agrees with
			// Low in IndicesToMask and MaskToIndices.
			return 1L << val - FirstDayOfMonth ;
		}
		
		// return the low order bit for the particular class
		public override int Low { get { return FirstDayOfMonth ; } }

		// convert an integer into a string
		static public string Convert( int val )
		{
			// A single value is wrapped in a one-element array and converted to the stored text
			// form.
			return Convert( new int[]{ val } ) ;
		}

		// convert an integer into a string
		static public string Convert( int[] val )
		{
			DaysOfMonthMask gm = new DaysOfMonthMask( val ) ;
			return gm.StringMask ;
		}

		// factory method - creates an object and sets mask
		// needed because constructor is hidden
		static public DaysOfMonthMask ConvertMask( long mask )
		{
			DaysOfMonthMask gm = new DaysOfMonthMask() ;
			// The raw bits are stored as given, without any range check against the first and last
			// constants.
			gm.m_mask = mask ;
			return gm ;
		}

		// constants
		public const int FirstDayOfMonth = 1;
		public const int LastDayOfMonth = 31;
	} // class DaysOfMonthMask
} // welratix.scheduler.device
