/*
 * Turns a string into a longer scrambled form and back again. EncryptString maps each character to
 * eight bits and rotates them by a count of their own bits. It then XOR-chains each byte with the
 * next, rotates again, splits every byte into two printable characters whose high nibble is 3 to
 * 7, and swaps some punctuation for other symbols. DecryptString runs the same steps in reverse
 * order, so each input character becomes exactly two output characters and back. The other methods
 * are bit-string helpers shared by both; Encrypt and Decrypt return their input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace meltaNo
{
 public static class Secure
 {
  public static String Encrypt(String input)
  {
    return input;
  }
  public static String Decrypt(String input)
  {
    return input;
  }
  public static String EncryptString(String str)
  {
     int length = str.Length;
     // A string of fewer than 2 characters is returned as is.
     if(length < 2)   return str;
     String[] res = new String[length];
     char posC='3';
     for(int i=0; i<length; i++)
     {
       if(i%2==0)    posC='0';
       else     posC='1';   
       String ch = ToBinary(str[i].ToString(),false);
       // Rotation keeps the count of zeros, so DecryptString can recompute the same amount from
       // the rotated bits and rotate back.
       res[i]= Rotate(ch,GetNumberOfZerosOrOnes(ch,posC));
     }
     String x = "01010011";
     for(int i=0; i<length-1; i++)
     {
       // Each step reads res[i+1] before it is changed, which is why DecryptString undoes the
       // chain from the last byte downward.
       res[i] = int2bin(int.Parse(bin2int(res[i])) ^ int.Parse(bin2int(res[i+1]))).Substring(24,8);
     }   
     res[length-1] = int2bin(int.Parse(bin2int(res[length-1])) ^ int.Parse(bin2int(x))).Substring(24,8);
  
     String strr ="";
     for(int i=0; i<length; i++)
     {
       if(i%2==0)    posC='1';
       else     posC='0';   
       String ch = res[i];
       res[i] = Rotate(ch,-(GetNumberOfZerosOrOnes(ch,posC)));
       // Each byte becomes two bytes whose high nibble is i%5+3. For example, at i=0 the byte
       // 10100110 becomes 0011 1010 and 0011 0110, that is ':' and '6'.
       res[i] = 
       int2bin((i%5+3)).Substring(28,4)+res[i].Substring(0,4)+
       int2bin((i%5+3)).Substring(28,4)+res[i].Substring(4,4);
       strr = strr + res[i];
     }
     String d = BinaryToString(strr);
     String d2 = "";
     String b="=a[]:;";
     String J="$a&!#*";
     int len = d.Length;
     for(int i=0; i<len; i++)
     {
      
       // Output characters lie in 0x30 to 0x7F, while '$', '&', '!', '#' and '*' lie below 0x30,
       // so this swap can be undone exactly; 'a' maps to itself.
       if(d[i]==b[0])
        d2=d2+ d[i].ToString().Replace(b[0],J[0]);
       else if(d[i]==b[1])
        d2=d2+ d[i].ToString().Replace(b[1],J[1]);
       else if(d[i]==b[2])
        d2=d2+ d[i].ToString().Replace(b[2],J[2]);
       else if(d[i]==b[3])        
        d2=d2+ d[i].ToString().Replace(b[3],J[3]);
       else if(d[i]==b[4])      
        d2=d2+ d[i].ToString().Replace(b[4],J[4]);
       else if(d[i]==b[5])      
        d2=d2+ d[i].ToString().Replace(b[5],J[5]);
       else
        d2=d2+ d[i].ToString();              
     }
    
     return d2 ;
  }
  public static String DecryptString(String str)
  {
     // Each original character took two characters. An odd trailing character is ignored, and
     // input under 4 characters is returned unchanged.
     int length = str.Length/2;
     if(length < 2)   return str;   
     
     String d2 = "";
     String b="=a[]:;";      
     String J="$a&!#*";
     int len = str.Length;
     for(int i=0; i<len; i++)
     {
      
       if(str[i]==J[0])
        d2=d2+ str[i].ToString().Replace(J[0],b[0]);
       else if(str[i]==J[1])
        d2=d2+ str[i].ToString().Replace(J[1],b[1]);
       else if(str[i]==J[2])
        d2=d2+ str[i].ToString().Replace(J[2],b[2]);
       else if(str[i]==J[3])        
        d2=d2+ str[i].ToString().Replace(J[3],b[3]);
       else if(str[i]==J[4])      
        d2=d2+ str[i].ToString().Replace(J[4],b[4]);
       else if(str[i]==J[5])      
        d2=d2+ str[i].ToString().Replace(J[5],b[5]);
       else
        d2=d2+ str[i].ToString();              
     }
     str = d2;     
    
     String[] res = new String[length];
     char posC='3';
     for(int i=0; i<length; i++)
     {
       if(i%2==0)    posC='1';
       else     posC='0';      
       String ch1 = ToBinary(str[2*i].ToString(),false);
       String ch2 = ToBinary(str[2*i+1].ToString(),false);
       // Only the low nibbles carry data; the high nibbles were the 3 to 7 markers.
       string ch = ch1.Substring(4,4)+ch2.Substring(4,4);
       res[i] = Rotate(ch,GetNumberOfZerosOrOnes(ch,posC));
     }
     
     String x = "01010011";
     
     // The last byte was XORed with the constant, so it is restored first; each earlier byte then
     // uses its already restored successor.
     res[length-1] = int2bin(int.Parse(bin2int(res[length-1])) ^ int.Parse(bin2int(x))).Substring(24,8);
     
     for(int i=length-1; i>0; i--)
     {
       res[i-1] = int2bin(int.Parse(bin2int(res[i-1])) ^ int.Parse(bin2int(res[i]))).Substring(24,8);                     
     }
  
     String strr ="";
     for(int i=0; i<length; i++)
     {
       if(i%2==0)    posC='0';
       else     posC='1';   
       String ch = res[i];
       res[i] = Rotate(ch,-(GetNumberOfZerosOrOnes(ch,posC)));
       strr = strr + res[i];
     }
     // ASCII decoding means only characters 0 to 127 survive the round trip.
     return BinaryToString(strr);    
  }
  public static String BinaryToString(String data)
  {
    List<Byte> byteList = new List<Byte>();
    for (int i = 0; i < data.Length; i += 8)
    {
      // The length must be a multiple of 8, or Substring throws.
      byteList.Add(Convert.ToByte(data.Substring(i, 8), 2));
    }
    return Encoding.ASCII.GetString(byteList.ToArray());
  }    
  private static String bin2int(String n)
  {    
     return System.Convert.ToInt32(n, 2).ToString();
  }
  private static String int2bin(int number)
  {
     long BinaryHolder;      
     char[] BinaryArray;      
     string BinaryResult="";      
     // Zero or negative input yields 32 zeros. Padding to 32 bits lets callers take the low byte
     // with Substring(24,8).
     while (number > 0)
     {
        BinaryHolder = (number % 2);
        BinaryResult += BinaryHolder;
        number = number / 2;
     }
      
     BinaryArray = BinaryResult.ToCharArray();
     Array.Reverse(BinaryArray);
     BinaryResult = new string(BinaryArray);
     int k = BinaryResult.Length;
     int r = 32-k;
     for(int i=0; i<r; i++)
     {
       BinaryResult = "0"+BinaryResult;       
     }        
     return BinaryResult;
  }
  private static String Reverse( String s )
  {
    char[] charArray = s.ToCharArray();
    Array.Reverse( charArray );
    return new string( charArray );
  }
  private static String Rotate(String str, Int32 m)
  {
    int k=m;
    // A non-positive m rotates right through reverse, left-rotate, reverse. For example,
    // Rotate("11000010",-2) gives "10110000".
    if(m < 1)   {str = Reverse(str); k = -m;}
    if ( str.Length < 1 ) return str;
    // When k equals the length it stays as is, which is still a full rotation.
    if ( k > str.Length )
    {
      k %= str.Length;
    }    
    StringBuilder sb = new StringBuilder(str.Substring( k, str.Length - k ));
    sb.Append( str.Substring( 0, k) );
    str = sb.ToString();
    if(m < 1)
    {
     str = Reverse(str);     
    }
    return str;
  }
  public static int GetNumberOfZerosOrOnes(String n, char i)
  {
    int l = n.Length;
    int count =0;
    for(int k=0; k<l; k++)
    {
      if(n[k]==i)       count++;
    }
    return count;
  }
  public static String ToBinary(String data, bool formatBits = false)
  {    
    char[] res = new char[(data.Length * 8) + (formatBits ? data.Length - 1 : 0)];
    int o = 0;
    for (int i = 0; i < data.Length; i++)
    {
     // A character above 255 gives more than 8 bits, because PadLeft never truncates.
     string bin = Convert.ToString(((int)data[i]), 2).PadLeft(8, '0');
     for (int j = 0; j < 8; j++)
     {
      res[o] = bin[j];
      o++;
     }        
     if (formatBits && i < data.Length - 1)
     {
      res[o] = ' '; 
      o++;
     }
    }
    return new string(res);
  }  
 } 
}
