using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.IO; // For path methods
using NAudio.Wave;
using System.Media;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using System.Net.NetworkInformation;

namespace RensaLix
{
}
