/*
 * Declares operations for listing unused drive letters as a stack, mapping a letter to a path with
 * credentials, and unmapping drives.
 */
using System;
using System.Collections.Generic;

namespace NetworkDriveHelper
{
    public interface NetworkDriveHelperinterface
    {
        Stack<String> GetUnusedDrives();
        int MapDrive(String letter, String targetPath, String username, String password);
        void UnmapDrive(String letter);
        void UnmapAllVPNDrives();
    }
}
