using System;using System.Collections;using System.Collections.Generic;using UnityEngine;using System.IO;public enum MissionEnum{Mission,}
