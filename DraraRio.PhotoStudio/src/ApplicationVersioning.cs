/*
 * Reads the major, minor and build numbers from the "Version=" part of the running assembly's full
 * name and keeps them in static fields. Each public property parses on first use. String formats
 * the numbers as major.minor.build followed by a fixed ".0", plus " TRIAL" in trial mode. The
 * cached flag is set only when all three numbers were found, so a partial parse is repeated on
 * every access.
 */
using System;
using System.Reflection;

namespace DraraRio.PhotoStudio
{
    public class ApplicationVersioning
    {
        static bool cached = false;
        
        static int major=0;
        
        public static int Major
        {
			get
            {
                if (!cached) getdata();
			    return major;
			}
		}
		
        static int minor=0;
        
        public static int Minor
        {
            get
            {
                if (!cached) getdata();
                return minor;
			}
		}
		
		static int build=0;
		
        public static int Build
        {
            get
            {
                if (!cached) getdata();
			    return build;
			}
		}
		
        public static string String
        {
            get
            {
                if (!cached) getdata();
                // After the getdata call above, Major, Minor and Build each check the cache again,
                // so a failed parse is retried up to three more times here.
                return Major.ToString() + "." + Minor.ToString() + "." + Build.ToString()+".0" + ((TrialMode.IsTrialMode()) ? " TRIAL" :"");
			}
		}
		
		static void getdata()
		{
	        // The numbers are reset first, so any early return leaves zero for every part that was
	        // not parsed.
	        major = 0;
	        minor=0;
	        build=0;
	
	        Assembly asm = Assembly.GetExecutingAssembly();
	        string s = asm.FullName;
	        int index = 0;
	        int nextindex=0;
	
	        index = s.IndexOf(",");
	        if (index < 0) return;
	
	        index++;
	        index = s.IndexOf("Version=", index);
	        if (index < 0) return;
	
	        index += 8;
	        nextindex = s.IndexOf(".", index);
	        if (nextindex < 0) return;
        
	        major = Convert.ToInt32(s.Substring(index , nextindex - index));
	        index = nextindex + 1;
	        nextindex = s.IndexOf(".", index);
	        if (nextindex < 0) return;
        
	        minor = Convert.ToInt32(s.Substring(index , nextindex - index));
	        index = nextindex + 1;
	        nextindex = s.IndexOf(".", index);
	        if (nextindex < 0) return;
        
	        build = Convert.ToInt32(s.Substring(index , nextindex - index));
	        index = nextindex + 1;

	        // The cache is marked only here, after all three numbers were read.
	        cached = true; return;
		}
    }
}
