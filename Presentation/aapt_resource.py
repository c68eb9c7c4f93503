# Build step: runs aapt on Resources/ and turns its R.java into the C# Resource class.
# Usage: aapt_resource.py <namespace> <intermediate dir> <output .cs> [framework-res.apk]
# aapt only takes lower-case file names, so the files are staged lower-cased and the
# constants get back the names' case as the Resources/ files spell them.
import os, re, shutil, subprocess, sys

namespace, work, output = sys.argv[1], sys.argv[2], sys.argv[3]
framework = sys.argv[4] if len(sys.argv) > 4 else "/usr/share/android-framework-res/framework-res.apk"
staging, gen = os.path.join(work, "aapt", "res"), os.path.join(work, "aapt", "gen")
shutil.rmtree(os.path.join(work, "aapt"), ignore_errors=True)

names = {}  # (resource type, lower-case name) -> name as spelled in Resources/
for folder in sorted(os.listdir("Resources")):
    source = os.path.join("Resources", folder)
    if not os.path.isdir(source):
        continue
    os.makedirs(os.path.join(staging, folder))
    for file in sorted(os.listdir(source)):
        shutil.copyfile(os.path.join(source, file), os.path.join(staging, folder, file.lower()))
        stem = file.split(".")[0]
        names[(folder.split("-")[0], stem.lower())] = stem
os.makedirs(gen)

result = subprocess.run(["aapt", "package", "-f", "-m", "-J", gen, "-M", "AndroidManifest.xml",
                         "-S", staging, "-I", framework], capture_output=True, text=True)
if result.returncode != 0:
    sys.exit("aapt failed: " + result.stdout + result.stderr)

classes = {"attr": "Attribute", "bool": "Boolean", "dimen": "Dimension"}
lines = ["// Generated at build time by aapt_resource.py from aapt's R.java.",
         "namespace " + namespace, "{", "    public partial class Resource", "    {"]
for root, _, files in os.walk(gen):
    for file in files:
        if file != "R.java":
            continue
        kind = None
        for line in open(os.path.join(root, file), encoding="utf-8"):
            start = re.search(r"static final class (\w+) \{", line)
            field = re.search(r"static final int (\w+)=(0x[0-9a-fA-F]+);", line)
            if start:
                if kind:
                    lines.append("        }")
                kind = start.group(1)
                lines += ["        public partial class " + classes.get(kind, kind[0].upper() + kind[1:]), "        {"]
            elif field and kind:
                name = names.get((kind, field.group(1)), field.group(1))
                lines.append("            public const int %s = %s;" % (name, field.group(2)))
        if kind:
            lines.append("        }")
lines += ["    }", "}", ""]
text = "\n".join(lines)

if not os.path.exists(output) or open(output, encoding="utf-8").read() != text:
    os.makedirs(os.path.dirname(os.path.abspath(output)), exist_ok=True)
    with open(output, "w", encoding="utf-8") as f:
        f.write(text)
